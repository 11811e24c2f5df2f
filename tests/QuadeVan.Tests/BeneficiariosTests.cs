/*
 * Exercises BeneficiariosController through the Db and Mvc helpers. SaveBeneficiarios registers a
 * member from a posted form together with indexed lists of savings and funeral beneficiaries.
 * Create and Edit add or change one beneficiary and answer with a JSON message, while the lookup
 * and Delete actions return views or redirects. Most tests first register their member through
 * SaveBeneficiarios (Registrar), then read its ID back from PERSONA by employee number. Results
 * are checked both in what the controller returns and by reading the tables directly.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Controllers;
using QuadeVan.Models;
using Xunit;

namespace QuadeVan.Tests
{
    using static Db;
    using static Mvc;

    /// <summary>
    /// Members and their beneficiaries (Beneficiarios). Each test registers members of its own, with cédulas
    /// 808-0000NN-... and employee numbers B8-NN; beneficiaries' cédulas start with 8NN.
    /// </summary>
    public class BeneficiariosTests
    {
        [Fact]
        public void SaveBeneficiarios_registers_the_member_with_savings_and_funeral_beneficiaries_and_refuses_duplicates()
        {
            // The savings percentages 60 and 40 add up to exactly 100, which the action accepts.
            // The funeral entry carries no percentage.
            var form = Miembro("B8-01", "808-000001-0001A");
            Beneficiario(form, "Beneficiario", 0, "Luis Uno", "801-000001-0001A", 1, 60m, 1);
            Beneficiario(form, "Beneficiario", 1, "Rosa Uno", "801-000001-0002A", 1, 40m, 4);
            Beneficiario(form, "BeneficiarioFuneral", 0, "Pedro Uno", "801-000001-0003A", 2, null, 3);

            // Run posts the form as Admin with an empty query string. CrearUsuario is the success
            // flag, and Mensaje doubles as the assertion's failure text.
            var r = Json(Run<BeneficiariosController>("POST", "SaveBeneficiarios", new NameValueCollection(), form, Admin));

            Assert.True((bool)r["CrearUsuario"], (string)r["Mensaje"]);
            int socio = Socio("B8-01");
            using (var db = new QuadeVanEntities())
            {
                // Savings and funeral entries alike end up as BENEFICIARIOS rows of the member.
                // Sorting by name makes the comparison independent of insert order.
                Assert.Equal(new[] { "Luis Uno", "Pedro Uno", "Rosa Uno" }, db.BENEFICIARIOS.Where(b => b.SOCIO == socio).Select(b => b.NOMBRE).OrderBy(n => n));
                // Registration also leaves a savings row at zero balance, exactly one contribution
                // record and AYUDA_FUNERAL set to S.
                Assert.Equal(0m, db.AHORRO.Single(a => a.SOCIO == socio).SALDO_ACTUAL);
                Assert.Equal(1, db.APORTACION.Count(a => a.SOCIO == socio));
                Assert.Equal("S", db.PERSONA.Find(socio).AYUDA_FUNERAL);
            }

            // A member with only a funeral list and no savings list must be accepted as well.
            var soloFuneral = Miembro("B8-02", "808-000002-0001A");
            Beneficiario(soloFuneral, "BeneficiarioFuneral", 0, "Marta Dos", "802-000001-0001A", 2, null, 4);
            Assert.True((bool)Json(Run<BeneficiariosController>("POST", "SaveBeneficiarios", new NameValueCollection(), soloFuneral, Admin))["CrearUsuario"]);

            // This reuses the first member's cédula with a new employee number, and the next line
            // reuses the first employee number with a new cédula. Each must be refused with its
            // own message.
            var cedula = Json(Run<BeneficiariosController>("POST", "SaveBeneficiarios", new NameValueCollection(), Miembro("B8-03", "808-000001-0001A"), Admin));
            var empleado = Json(Run<BeneficiariosController>("POST", "SaveBeneficiarios", new NameValueCollection(), Miembro("B8-01", "808-000003-0001A"), Admin));
            // 70 + 31 = 101 is over 100, so the whole registration is refused.
            var porcentaje = Miembro("B8-04", "808-000004-0001A");
            Beneficiario(porcentaje, "Beneficiario", 0, "Ana Cuatro", "804-000001-0001A", 1, 70m, 1);
            Beneficiario(porcentaje, "Beneficiario", 1, "Eva Cuatro", "804-000001-0002A", 1, 31m, 1);
            var suma = Json(Run<BeneficiariosController>("POST", "SaveBeneficiarios", new NameValueCollection(), porcentaje, Admin));

            Assert.Equal("Ya existe el numero de cedula", (string)cedula["Mensaje"]);
            Assert.Equal("Ya existe el numero de empleado", (string)empleado["Mensaje"]);
            Assert.Equal("La sumatoria de los porcentajes no puede exceder del 100%", (string)suma["Mensaje"]);
            // None of the refused registrations may leave a PERSONA row behind. B8-01 is left out
            // of the query because it exists from the first registration.
            Assert.Equal(0, Scalar("SELECT COUNT(*)::int FROM \"PERSONA\" WHERE \"NO_EMPLEADO\" IN ('B8-03', 'B8-04')"));
        }

        [Fact]
        public void A_members_beneficiaries_are_looked_up_by_member()
        {
            int socio = Registrar("B8-10", "808-000010-0001A");
            // Create binds the anonymous object's properties as form fields and answers with a
            // lowercase success flag.
            var nuevo = Json(Post<BeneficiariosController>("Create", Nuevo(socio, "Hugo Diez", "810-000001-0001A", 1, 50m, 1)));
            // The ID is read back by the beneficiary's cédula, which only this test uses.
            int id = Scalar("SELECT \"ID\" FROM \"BENEFICIARIOS\" WHERE \"CEDULA\" = '810-000001-0001A'");

            var lista = (ViewResult)Get<BeneficiariosController>("BeneficiarioSocio", new { id = socio });
            var detalle = (ViewResult)Get<BeneficiariosController>("Details", new { id });

            Assert.True((bool)nuevo["success"]);
            Assert.Equal("Hugo Diez", ((List<BENEFICIARIOS>)lista.Model).Single().NOMBRE);
            // DatoSocio carries the member's name, which Miembro builds as "Socio " plus the
            // employee number.
            Assert.Equal("Socio B8-10", lista.ViewData["DatoSocio"]);
            Assert.Equal(socio, ((BENEFICIARIOS)detalle.Model).SOCIO);
            // Index lists members (PERSONA), not beneficiaries, and the new member must be among
            // them.
            Assert.Contains((List<PERSONA>)((ViewResult)Get<BeneficiariosController>("Index")).Model, p => p.ID == socio);
        }

        [Fact]
        public void Create_keeps_the_limits_of_each_beneficiary_type()
        {
            int socio = Registrar("B8-20", "808-000020-0001A");
            // Crear returns only the lowercase mensaje field. An empty string means the
            // beneficiary was saved.
            string Crear(string cedula, int tipo, decimal? porcentaje, int parentesco) =>
                (string)Json(Post<BeneficiariosController>("Create", Nuevo(socio, "B " + cedula, cedula, tipo, porcentaje, parentesco)))["mensaje"];

            // Savings (type 1) runs as follows: 50 is accepted, the same cédula is refused, and 50
            // + 51 = 101 is refused. Then 30 and 20 bring the sum to 100 with three entries, and a
            // fourth is refused by the count of three even at 0 %.
            Assert.Equal("", Crear("820-000001-0001A", 1, 50m, 1));
            Assert.Equal("La cedula ya existe", Crear("820-000001-0001A", 1, 10m, 1));
            Assert.Equal("La sumatoria de los porcentaje de los beneficiarios sobre pasa el 100%", Crear("820-000001-0002A", 1, 51m, 1));
            Assert.Equal("", Crear("820-000001-0003A", 1, 30m, 1));
            Assert.Equal("", Crear("820-000001-0004A", 1, 20m, 1));
            Assert.Equal("El Socio ya tiene 3 beneficiarios de ahorro", Crear("820-000001-0005A", 1, 0m, 1));
            // Type 2 with relationship 2 allows five entries, and the sixth is refused.
            for (int i = 1; i <= 5; i++)
                Assert.Equal("", Crear("820-000002-000" + i + "A", 2, null, 2));
            Assert.Equal("El socio ya tiene 5 hijos registrados", Crear("820-000002-0006A", 2, null, 2));
            // Type 3 allows a single entry per member.
            Assert.Equal("", Crear("820-000003-0001A", 3, null, 1));
            Assert.Equal("El Socio ya tiene registrado un beneficiario en caso de fallecimiento", Crear("820-000003-0002A", 3, null, 1));
            // A blank type and relationship give the required-fields message.
            Assert.Equal("Debe llenar todos los campos requeridos",
                (string)Json(Post<BeneficiariosController>("Create", new { SOCIO = socio, NOMBRE = "Sin tipo", TIPO_BENEFICIARIO = "", PARENTESCO = "" }))["mensaje"]);
            // The saved rows are 3 savings + 5 of type 2 + 1 of type 3 = 9, so none of the refused
            // calls left a row.
            Assert.Equal(9, Scalar("SELECT COUNT(*)::int FROM \"BENEFICIARIOS\" WHERE \"SOCIO\" = {0}", socio));
        }

        [Fact]
        public void Edit_saves_a_beneficiary_of_each_type_a_member_with_five_children_can_edit_one_and_a_change_into_savings_keeps_the_savings_limits()
        {
            // The member gets five type-2 children, one savings beneficiary at 60 % and one type-3
            // beneficiary, all read back keyed by cédula.
            int socio = Registrar("B8-30", "808-000030-0001A");
            for (int i = 1; i <= 5; i++)
                Post<BeneficiariosController>("Create", Nuevo(socio, "Hijo " + i, "830-000002-000" + i + "A", 2, null, 2));
            Post<BeneficiariosController>("Create", Nuevo(socio, "Ahorro", "830-000001-0001A", 1, 60m, 1));
            Post<BeneficiariosController>("Create", Nuevo(socio, "Fallecimiento", "830-000003-0001A", 3, null, 1));
            Dictionary<string, BENEFICIARIOS> b;
            using (var db = new QuadeVanEntities())
                b = db.BENEFICIARIOS.Where(x => x.SOCIO == socio).ToDictionary(x => x.CEDULA);

            // Editar posts every field back and changes only the name and percentage. It keeps the
            // creation user and date so the edit can be checked not to lose them.
            string Editar(BENEFICIARIOS x, string nombre, decimal? porcentaje) => (string)Json(Post<BeneficiariosController>("Edit", new
            {
                x.ID, x.SOCIO, NOMBRE = nombre, x.CEDULA, x.TIPO_BENEFICIARIO, PORCENTAJE = porcentaje, x.PARENTESCO,
                x.USUARIO_CREACION, x.FECHA_CREACION
            }))["mensaje"];

            // The only savings row holds 60. 101 is refused, but 100 is accepted, so the sum
            // leaves out the edited row's old 60 (60 + 100 would be over).
            Assert.Equal("La sumatoria de los porcentaje de los beneficiarios sobre pasa el 100%", Editar(b["830-000001-0001A"], "Ahorro", 101m));
            Assert.Equal("", Editar(b["830-000001-0001A"], "Ahorro", 100m));
            Assert.Equal("", Editar(b["830-000003-0001A"], "Fallecimiento dos", null));
            // A member with five children can still edit one of them, so the child limit does not
            // count the edited row again.
            Assert.Equal("", Editar(b["830-000002-0001A"], "Hijo uno", null));
            using (var db = new QuadeVanEntities())
            {
                var hijo = db.BENEFICIARIOS.Find(b["830-000002-0001A"].ID);
                Assert.Equal("Hijo uno", hijo.NOMBRE);
                Assert.Equal(2, hijo.PARENTESCO);
                // The posted creation user survives, and the edit sets FECHA_MODIFICACION.
                Assert.Equal("admin", hijo.USUARIO_CREACION);
                Assert.NotNull(hijo.FECHA_MODIFICACION);
                Assert.Equal("Fallecimiento dos", db.BENEFICIARIOS.Find(b["830-000003-0001A"].ID).NOMBRE);
                Assert.Equal(100m, db.BENEFICIARIOS.Find(b["830-000001-0001A"].ID).PORCENTAJE);
            }

            // Cambiar turns a beneficiary into savings type 1 at the given percentage and keeps
            // its other fields.
            string Cambiar(BENEFICIARIOS x, decimal porcentaje) => (string)Json(Post<BeneficiariosController>("Edit", new
            {
                x.ID, x.SOCIO, x.NOMBRE, x.CEDULA, TIPO_BENEFICIARIO = 1, PORCENTAJE = porcentaje, x.PARENTESCO, x.USUARIO_CREACION, x.FECHA_CREACION
            }))["mensaje"];
            // At 1 %, the type-3 row would make 100 + 1 = 101 together with the savings row edited
            // to 100 above.
            Assert.Equal("La sumatoria de los porcentaje de los beneficiarios sobre pasa el 100%", Cambiar(b["830-000003-0001A"], 1m));
            // Two savings rows at 0 % are inserted straight into the table, bypassing Create. The
            // member then has three savings beneficiaries while the sum stays 100.
            Sql("INSERT INTO \"BENEFICIARIOS\" (\"SOCIO\", \"NOMBRE\", \"TIPO_BENEFICIARIO\", \"PORCENTAJE\", \"PARENTESCO\") VALUES ({0}, 'Ahorro dos', 1, 0, 1), ({0}, 'Ahorro tres', 1, 0, 1)", socio);
            // A fourth savings entry at 0 % passes the sum but hits the count of three.
            Assert.Equal("El Socio ya tiene 3 beneficiarios de ahorro", Cambiar(b["830-000003-0001A"], 0m));
            // With three savings rows present, editing one that already is a savings row is still
            // accepted, so the count does not block it.
            Assert.Equal("", Editar(b["830-000001-0001A"], "Ahorro", 100m));
        }

        [Fact]
        public void Delete_removes_the_beneficiary()
        {
            int socio = Registrar("B8-40", "808-000040-0001A");
            // The beneficiary is type 2 with relationship 5.
            Post<BeneficiariosController>("Create", Nuevo(socio, "Se va", "840-000001-0001A", 2, null, 5));
            int id = Scalar("SELECT \"ID\" FROM \"BENEFICIARIOS\" WHERE \"CEDULA\" = '840-000001-0001A'");

            // GET Delete shows the beneficiary to confirm, and POST removes it and redirects to
            // Index.
            Assert.Equal("Se va", ((BENEFICIARIOS)((ViewResult)Get<BeneficiariosController>("Delete", new { id })).Model).NOMBRE);
            var result = (RedirectToRouteResult)Post<BeneficiariosController>("Delete", new { id });

            Assert.Equal("Index", result.RouteValues["action"]);
            Assert.Equal(0, Scalar("SELECT COUNT(*)::int FROM \"BENEFICIARIOS\" WHERE \"ID\" = {0}", id));
        }

        /// <summary>
        /// This builds the registration fields from an employee number and a cédula. All other
        /// values are fixed and shared by every member, and no beneficiary lists are included.
        /// </summary>
        private static NameValueCollection Miembro(string empleado, string cedula)
        {
            return new NameValueCollection
            {
                { "NO_EMPLEADO", empleado }, { "CEDULA", cedula }, { "NOMBRES", "Socio " + empleado }, { "ESTADO", "A" },
                { "SEXO", "F" }, { "FECHA_INGRESO", "2024-01-15" }, { "CUENTA_BANCARIA", "100200" }, { "CUOTA_AHORRO", "500" },
                { "SALARIO", "25000" }, { "DEPARTAMENTO", "1" }, { "MUNICIPIO", "1" }, { "TIPO_PAGO", "1" }, { "PROFESION", "0" }, { "AGENCIA", "1" }
            };
        }

        private static void Beneficiario(NameValueCollection form, string lista, int i, string nombre, string cedula, int tipo, decimal? porcentaje, int parentesco)
        {
            // Keys take the indexed form lista[i].FIELD, e.g. Beneficiario[1].NOMBRE, so the MVC
            // model binder fills entry i of that list.
            string p = lista + "[" + i + "].";
            form.Add(p + "NOMBRE", nombre);
            form.Add(p + "CEDULA", cedula);
            form.Add(p + "TIPO_BENEFICIARIO", tipo.ToString());
            // A null percentage becomes an empty string and is posted as a blank field.
            form.Add(p + "PORCENTAJE", porcentaje.ToString());
            form.Add(p + "PARENTESCO", parentesco.ToString());
        }

        /// <summary>A member registered through SaveBeneficiarios, with no beneficiaries.</summary>
        private static int Registrar(string empleado, string cedula)
        {
            // The JSON answer is ignored, and the member's ID is read back by employee number.
            Run<BeneficiariosController>("POST", "SaveBeneficiarios", new NameValueCollection(), Miembro(empleado, cedula), Admin);
            return Socio(empleado);
        }

        private static int Socio(string empleado)
        {
            // Employee numbers are kept unique per test, so this finds exactly the member
            // registered.
            return Scalar("SELECT \"ID\" FROM \"PERSONA\" WHERE \"NO_EMPLEADO\" = {0}", empleado);
        }

        private static object Nuevo(int socio, string nombre, string cedula, int tipo, decimal? porcentaje, int parentesco)
        {
            // All beneficiaries get the same fixed birth date.
            return new { SOCIO = socio, NOMBRE = nombre, CEDULA = cedula, FECHA_NACIMIENTO = "2001-02-03", TIPO_BENEFICIARIO = tipo, PORCENTAJE = porcentaje, PARENTESCO = parentesco };
        }
    }
}
