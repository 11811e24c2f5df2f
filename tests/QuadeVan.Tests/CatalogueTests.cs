using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Controllers;
using QuadeVan.Models;
using Xunit;

namespace QuadeVan.Tests
{
    public class CatalogueTests
    {
        [Fact]
        public void TipoCambio_create_stores_the_rate_and_the_list_shows_it()
        {
            var fecha = new DateTime(2031, 3, 4);
            var result = Mvc.Post<TipoCambioController>("Create", new { FECHA = fecha, COMPRA = 36.5m, VENTA = 36.9m });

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

            var result = (ViewResult)Mvc.Post<TipoCambioController>("Create", new { FECHA = fecha.AddHours(10), COMPRA = 37m, VENTA = 38m });

            Assert.True(result.ViewData.ModelState.ContainsKey("exist"));
            using (var db = new QuadeVanEntities())
                Assert.Equal(1, db.TIPO_CAMBIO.Count(t => t.FECHA.Year == 2031 && t.FECHA.Month == 5 && t.FECHA.Day == 6));
        }

        [Fact]
        public void Profesion_create_then_edit_keeps_the_audit_fields()
        {
            Mvc.Post<ProfesionsController>("Create", new { DESCRIPCION = "Topógrafo" });
            PROFESION creada;
            using (var db = new QuadeVanEntities())
                creada = db.PROFESION.Single(p => p.DESCRIPCION == "Topógrafo");
            Assert.Equal("admin", creada.USUARIO_CREACION);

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
        }
    }
}
