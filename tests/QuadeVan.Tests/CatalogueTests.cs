/*
 * Exercises the catalogue controllers end to end: each test posts or gets through the Mvc helper,
 * checks the action result (a redirect to Index, a view with its model or ModelState, or a JSON
 * body read with Json), then reads the stored row back through QuadeVanEntities or a raw Db.Scalar
 * query. Tests on the same controller chain calls in order, so an id taken from one response or
 * query feeds the next Edit or Delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Controllers;
using QuadeVan.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuadeVan.Tests
{
    using static Mvc;

    public class CatalogueTests
    {
        [Fact]
        public void TipoCambio_create_stores_the_rate_and_the_list_shows_it()
        {
            // A distinct date keeps Single below from meeting another test's rate; Single throws
            // on zero or several matches.
            var fecha = new DateTime(2031, 3, 4);
            var result = Mvc.Post<TipoCambioController>("Create", new { FECHA = fecha, COMPRA = 36.5m, VENTA = 36.9m });

            // The cast throws if Create answered with a view instead of a redirect, so a failed
            // save fails here.
            Assert.Equal("Index", ((RedirectToRouteResult)result).RouteValues["action"]);
            var list = (List<TIPO_CAMBIO>)((ViewResult)Mvc.Get<TipoCambioController>("Index")).Model;
            var saved = list.Single(t => t.FECHA == fecha);
            Assert.Equal(36.5m, saved.COMPRA);
            Assert.Equal(36.9m, saved.VENTA);
        }

        [Fact]
        public void TipoCambio_create_refuses_a_second_rate_on_the_same_day()
        {
            var fecha = new DateTime(2031, 5, 6);
            Mvc.Post<TipoCambioController>("Create", new { FECHA = fecha, COMPRA = 36.5m, VENTA = 36.9m });

            // Same calendar day ten hours later with different rates: the refusal must be by day,
            // not by exact timestamp, and comes back as a view rather than a redirect.
            var result = (ViewResult)Mvc.Post<TipoCambioController>("Create", new { FECHA = fecha.AddHours(10), COMPRA = 37m, VENTA = 38m });

            Assert.True(result.ViewData.ModelState.ContainsKey("exist"));
            // Counting by year, month and day catches the 10:00 row too, so 1 proves the second
            // rate was not stored.
            using (var db = new QuadeVanEntities())
                Assert.Equal(1, db.TIPO_CAMBIO.Count(t => t.FECHA.Year == 2031 && t.FECHA.Month == 5 && t.FECHA.Day == 6));
        }

        [Fact]
        public void Profesion_create_then_edit_keeps_the_audit_fields_and_delete_takes_the_anti_forgery_token()
        {
            // The post carries no audit fields, so the "admin" creation user checked below must
            // come from the controller.
            Mvc.Post<ProfesionsController>("Create", new { DESCRIPCION = "Topógrafo" });
            PROFESION creada;
            using (var db = new QuadeVanEntities())
                creada = db.PROFESION.Single(p => p.DESCRIPCION == "Topógrafo");
            Assert.Equal("admin", creada.USUARIO_CREACION);

            // The creation user and date go back in the post as a form would send them; the
            // asserts check they survive and that USUARIO_MODIFICACION gets filled.
            var result = Mvc.Post<ProfesionsController>("Edit", new
            {
                creada.ID, DESCRIPCION = "Topógrafa", creada.USUARIO_CREACION, creada.FECHA_CREACION
            });

            Assert.Equal("Index", ((RedirectToRouteResult)result).RouteValues["action"]);
            using (var db = new QuadeVanEntities())
            {
                var editada = db.PROFESION.Find(creada.ID);
                Assert.Equal("Topógrafa", editada.DESCRIPCION);
                Assert.Equal("admin", editada.USUARIO_MODIFICACION);
                Assert.Equal("admin", editada.USUARIO_CREACION);
            }

            Mvc.Post<ProfesionsController>("Delete", query: new { id = creada.ID });
            // count(*) is bigint in PostgreSQL; the ::int cast lets it compare with the int 0.
            Assert.Equal(0, Db.Scalar("SELECT count(*)::int FROM \"PROFESION\" WHERE \"ID\" = {0}", creada.ID));
            Assert.True(Mvc.PostConToken<ProfesionsController>("DeleteConfirmed"));
        }
    
        [Fact]
        public void Agencia_create_refuses_an_empty_name_and_edit_keeps_the_creation_stamp()
        {
            // The Agencia actions answer JSON with Result, Mensaje and idAgencia keys, read below.
            var vacia = Json(Mvc.Post<AGENCIAController>("Create", new { NOMBRE = "", DIRECCION = "Km 5" }));
            var creada = Json(Mvc.Post<AGENCIAController>("Create", new { NOMBRE = "Sucursal Masaya", DIRECCION = "Km 28", TELEFONO = "2522-0000" }));

            Assert.False((bool)vacia["Result"]);
            Assert.Equal("Debe llenar todos los campos requeridos", (string)vacia["Mensaje"]);
            Assert.True((bool)creada["Result"]);
            int id = (int)creada["idAgencia"];
            // Unlike the Profesion edit, this post omits USUARIO_CREACION and FECHA_CREACION, yet
            // the asserts expect both still set afterwards.
            var editada = Json(Mvc.Post<AGENCIAController>("Edit", new { ID = id, NOMBRE = "Sucursal Masaya Centro", DIRECCION = "Km 28", TELEFONO = "2522-0001" }));

            Assert.True((bool)editada["Result"]);
            using (var db = new QuadeVanEntities())
            {
                var agencia = db.AGENCIA.Find(id);
                Assert.Equal("Sucursal Masaya Centro", agencia.NOMBRE);
                Assert.Equal("admin", agencia.USUARIO_CREACION);
                Assert.NotNull(agencia.FECHA_CREACION);
                Assert.Equal("admin", agencia.USUARIO_MODIFICACION);
            }
        }

        [Fact]
        public void Referencia_prestamo_create_then_edit()
        {
            // This controller's JSON uses "Id" and "Success" rather than Agencia's keys.
            var creada = Json(Mvc.Post<Referencia_PrestamoController>("Create", new { DESCRIPCION = "Compra de vehículo" }));
            int id = (int)creada["Id"];
            REFERENCIA_PRESTAMO referencia;
            using (var db = new QuadeVanEntities())
                referencia = db.REFERENCIA_PRESTAMO.Find(id);

            var editada = Json(Mvc.Post<Referencia_PrestamoController>("Edit", new
            {
                ID = id, DESCRIPCION = "Compra de motocicleta", referencia.USUARIO_CREACION, referencia.FECHA_CREACION
            }));

            Assert.True((bool)creada["Success"]);
            Assert.True((bool)editada["Success"]);
            using (var db = new QuadeVanEntities())
                Assert.Equal("Compra de motocicleta", db.REFERENCIA_PRESTAMO.Find(id).DESCRIPCION);
        }

        [Fact]
        public void Role_create_edit_and_delete_by_a_post_with_the_anti_forgery_token()
        {
            Mvc.Post<RoleController>("Create", new { Name = "Cajero" });
            // Single requires "Cajero" to be the only role of that name in the Index list.
            var rol = ((List<RoleViewModel>)((ViewResult)Mvc.Get<RoleController>("Index")).Model).Single(r => r.Name == "Cajero");

            Mvc.Post<RoleController>("Edit", new { rol.Id, Name = "Cajera" });
            var editado = (RoleViewModel)((ViewResult)Mvc.Get<RoleController>("Details", new { id = rol.Id })).Model;
            Assert.Equal("Cajera", editado.Name);

            // A GET on DeleteConfirmed is expected to throw HttpException, so deletion can only
            // happen through the POST below.
            Assert.Throws<System.Web.HttpException>(() => Mvc.Get<RoleController>("DeleteConfirmed", new { id = rol.Id }));
            Assert.True(Mvc.PostConToken<RoleController>("DeleteConfirmed"));
            Mvc.Post<RoleController>("DeleteConfirmed", new { id = rol.Id });
            // The role is looked up by Id, so a renamed or re-created role with another Id does
            // not hide a failed delete.
            Assert.DoesNotContain(((List<RoleViewModel>)((ViewResult)Mvc.Get<RoleController>("Index")).Model), r => r.Id == rol.Id);
        }
    }
}
