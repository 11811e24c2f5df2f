/*
 * Tests of the funeral aid screens, which drive AFUNERALController through the Post and Get
 * helpers and check the results in the database with Scalar, Sql and QuadeVanEntities. Each test
 * seeds its own pay type and period rows with the Periodo and Socio helpers, then posts events
 * built by Evento, so the charges a Create spreads over a pay type reach only members that test
 * made. Periods are posted as "MM/yyyy" and the assertions look them up by the stored key
 * "MMyyyy": "01/2088" becomes "012088".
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
    using static Db;
    using static Mvc;

    /// <summary>
    /// Funeral aid (AFUNERAL). An event charges every contributing member of its pay type, so each test works on
    /// pay types of its own (181..186, made here) and on periods of 2088.
    /// </summary>
    public class AfuneralTests
    {
        /// <summary>
        /// A posted amount of 125 redirects to Create, whose ViewData then carries 125, so the
        /// amount survives into the next request. An empty amount instead returns the Index view
        /// with its event list and an invalid ModelState.
        /// </summary>
        [Fact]
        public void Index_sets_the_amount_per_member_and_an_empty_amount_shows_the_list_again()
        {
            var guardado = (RedirectToRouteResult)Post<AFUNERALController>("Index", new { MONTO = 125m });
            var vacio = (ViewResult)Post<AFUNERALController>("Index", new { MONTO = "" });

            Assert.Equal("Create", guardado.RouteValues["action"]);
            Assert.Equal(125m, ((ViewResult)Get<AFUNERALController>("Create")).ViewData["MONTO"]);
            Assert.IsType<List<AYUDA_FUNERAL>>(vacio.Model);
            Assert.False(vacio.ViewData.ModelState.IsValid);
        }

        [Fact]
        public void A_member_moves_to_the_exceptions_and_back_only_by_a_post_with_the_anti_forgery_token()
        {
            int socio = Socio(181);
            // Both local functions post again on every call, so each assertion sees the lists as
            // they stand after the preceding move, not as a snapshot.
            bool Activo() => Json(Post<AFUNERALController>("GetPersonaFuneralActivos"))["personas"].Any(p => (int)p["ID"] == socio);
            bool Exceptuado() => Json(Post<AFUNERALController>("GetPersonaFuneralExcepciones"))["personas"].Any(p => (int)p["ID"] == socio);

            // A GET of the move action throws HttpException, and the Activo check that follows
            // shows the member was not moved by it.
            Assert.Throws<System.Web.HttpException>(() => Get<AFUNERALController>("RemovePersonAactiva", new { ID = socio }));
            Assert.True(Activo());
            // The POST returns the member ID as its JSON data and moves the member from the active
            // list to the exceptions. RemovePersonaInactiva then moves it back.
            Assert.Equal(socio, ((JsonResult)Post<AFUNERALController>("RemovePersonAactiva", new { ID = socio })).Data);
            Assert.False(Activo());
            Assert.True(Exceptuado());
            Post<AFUNERALController>("RemovePersonaInactiva", new { ID = socio });
            Assert.True(Activo());
            Assert.False(Exceptuado());
            // PostConToken is checked for each of the four posting actions, with the action name
            // as the failure message so that a failing action is named.
            Assert.All(new[] { "RemovePersonAactiva", "RemovePersonaInactiva", "Create", "Index" }, a => Assert.True(PostConToken<AFUNERALController>(a), a));
        }

        [Fact]
        public void Create_charges_every_contributing_member_of_the_pay_type_but_the_bereaved()
        {
            Periodo(182, "01", "A");
            int socio = Socio(182), uno = Socio(182), dos = Socio(182);
            // Three more members are made alongside: one with the funeral flag "N", one with a
            // leaving date and one of pay type 181. The final assertion proves each of them is
            // left out of the charges.
            Socio(182, "N");
            Socio(182, baja: true);
            Socio(181);
            // The beneficiary belongs to the bereaved member, and it is what GetBeneFuneral lists
            // and what GetDatoBeneFuneral reports with parentesco 2.
            int hijo = Scalar("INSERT INTO \"BENEFICIARIOS\" (\"SOCIO\", \"NOMBRE\", \"TIPO_BENEFICIARIO\", \"PARENTESCO\") VALUES ({0}, 'Hijo fallecido', 2, 2) RETURNING \"ID\"", socio);

            var dato = Json(Post<AFUNERALController>("GetDatoSocio", new { Socio = socio }));
            var beneficiarios = (SelectList)((JsonResult)Post<AFUNERALController>("GetBeneFuneral", new { Socio = socio })).Data;
            var parentesco = Json(Post<AFUNERALController>("GetDatoBeneFuneral", new { beneficiario = hijo }));
            var periodo = Json(Post<AFUNERALController>("ValidarPeriodo", new { tipo_pago = 182, periodo = "01/2088" }));
            // Evento posts period "01/2088", which is stored as "012088" in both the event and its
            // detail rows.
            var result = (ViewResult)Post<AFUNERALController>("Create", Evento(socio, 182, "01/2088", "Hijo fallecido"));

            Assert.Equal("182", (string)dato["pago"]);
            Assert.Equal("Hijo fallecido", beneficiarios.Single().Text);
            Assert.Equal(2, (int)parentesco["parentesco"]);
            Assert.True((bool)periodo["tipo"]);
            Assert.Contains("Funeraria()", (string)result.ViewData["Mensaje"]);
            using (var db = new QuadeVanEntities())
            {
                // Each charge must equal the per-member amount kept in CONFIGURACION row 1,
                // whatever value it holds when the test runs.
                decimal monto = db.CONFIGURACION.Find(1).MONTO_AYUDA_FUNERAL.Value;
                Assert.Equal("N", db.AYUDA_FUNERAL.Find("012088", socio, 182).APLICADO);
                var cargos = db.AYUDA_FUNERAL_DET.Where(d => d.PERIODO == "012088" && d.TIPO_PAGO == 182).ToList();
                // Only uno and dos are charged. The bereaved socio is excluded even though it is a
                // contributing member of pay type 182.
                Assert.Equal(new[] { uno, dos }, cargos.Select(c => c.SOCIO).OrderBy(s => s));
                Assert.All(cargos, c => { Assert.Equal(socio, c.SOCIO_OCURRENCIA); Assert.Equal(monto, c.MONTO); Assert.Equal("N", c.PAGADO); });
            }
        }

        [Fact]
        public void A_missing_or_closed_period_is_refused_with_its_message_and_the_state_is_that_of_the_own_pay_type()
        {
            // Pay type 184 gets a closed period 01/2088 with the same key "012088" as the open
            // period of 183. ValidarPeriodo returning true for 183 therefore shows the state is
            // read per pay type, not by the period key alone.
            Periodo(184, "01", "C");
            Periodo(183, "01", "A");
            Periodo(183, "02", "C");
            int socio = Socio(183);
            Socio(183);

            // Period 02 of 183 exists but is closed, and period 09 was never made, which gives the
            // two different refusal messages.
            var cerrado = (ViewResult)Post<AFUNERALController>("Create", Evento(socio, 183, "02/2088", "Madre"));
            var falta = (ViewResult)Post<AFUNERALController>("Create", Evento(socio, 183, "09/2088", "Madre"));
            var abierto = Json(Post<AFUNERALController>("ValidarPeriodo", new { tipo_pago = 183, periodo = "01/2088" }));
            Post<AFUNERALController>("Create", Evento(socio, 183, "01/2088", "Madre"));

            Assert.True((bool)abierto["tipo"]);
            Assert.StartsWith("El Periodo se encuentra cerrado", (string)cerrado.ViewData["Error"]);
            Assert.Equal("El Periodo no existe", falta.ViewData["Error"]);
            // Exactly one event row exists for 183, and it is in 012088, so neither refused Create
            // wrote anything.
            Assert.Equal(1, Scalar("SELECT COUNT(*)::int FROM \"AYUDA_FUNERAL\" WHERE \"TIPO_PAGO\" = 183 AND \"PERIODO\" = '012088'"));
            Assert.Equal(0, Scalar("SELECT COUNT(*)::int FROM \"AYUDA_FUNERAL\" WHERE \"TIPO_PAGO\" = 183 AND \"PERIODO\" <> '012088'"));
        }

        [Fact]
        public void Registering_again_replaces_an_unapplied_event_and_an_applied_one_is_kept()
        {
            Periodo(185, "01", "A");
            int socio = Socio(185);
            // This second member of 185 is the only one who gets charged. The detail count of 1
            // therefore shows that a repeated registration replaces the charges instead of adding
            // to them.
            Socio(185);
            Post<AFUNERALController>("Create", Evento(socio, 185, "01/2088", "Padre"));
            // Same period, member and pay type as before, now with a corrected name, while the
            // event is still unapplied.
            Post<AFUNERALController>("Create", Evento(socio, 185, "01/2088", "Padre corregido"));

            Assert.Equal("Padre corregido", new QuadeVanEntities().AYUDA_FUNERAL.Find("012088", socio, 185).NOMBRE_FALLECIDO);
            Assert.Equal(1, Scalar("SELECT COUNT(*)::int FROM \"AYUDA_FUNERAL_DET\" WHERE \"TIPO_PAGO\" = 185"));

            // Marking the event applied with "S" makes the next Create refuse with a message
            // naming PeriodoPago(), and the stored name stays "Padre corregido".
            Sql("UPDATE \"AYUDA_FUNERAL\" SET \"APLICADO\" = 'S' WHERE \"TIPO_PAGO\" = 185");
            var result = (ViewResult)Post<AFUNERALController>("Create", Evento(socio, 185, "01/2088", "Otro"));

            Assert.Contains("PeriodoPago()", (string)result.ViewData["Mensaje"]);
            Assert.Equal("Padre corregido", new QuadeVanEntities().AYUDA_FUNERAL.Find("012088", socio, 185).NOMBRE_FALLECIDO);
        }

        [Fact]
        public void An_event_is_listed_edited_and_deleted_by_its_period_member_and_pay_type()
        {
            Periodo(186, "01", "A");
            int socio = Socio(186);
            // The event and one charge are inserted directly, already applied and with ROC and
            // CONSECUTIVO set, so this test covers only listing, editing and deleting.
            Sql("INSERT INTO \"AYUDA_FUNERAL\" (\"PERIODO\", \"SOCIO\", \"TIPO_PAGO\", \"TIPO_PAGO_SOCIO\", \"PARENTESCO\", \"FECHA_OCURRENCIA\", \"NOMBRE_FALLECIDO\", \"USUARIO_CREACION\", \"APLICADO\", \"ROC\", \"CONSECUTIVO\") " +
                "VALUES ('012088', {0}, 186, 186, 4, '2088-01-05', 'Madre', 'admin', 'S', 'R-186', 'FUNERAL')", socio);
            Sql("INSERT INTO \"AYUDA_FUNERAL_DET\" (\"PERIODO\", \"LINEA\", \"SOCIO_OCURRENCIA\", \"SOCIO\", \"TIPO_PAGO\", \"TIPO_PAGO_SOCIO\", \"MONTO\", \"PAGADO\") " +
                "VALUES ('012088', 1, {0}, {1}, 186, 186, 10, 'N')", socio, Socio(186));
            // An event's key is its period, member and pay type, matching the order that Find
            // takes.
            var clave = new { id = socio, periodo = "012088", tipo_pago = 186 };

            Assert.Contains((List<AYUDA_FUNERAL>)((ViewResult)Get<AFUNERALController>("Index")).Model, a => a.SOCIO == socio && a.TIPO_PAGO == 186);
            Assert.Equal(socio, ((PERSONA)((ViewResult)Get<AFUNERALController>("Details", new { persona = socio })).Model).ID);
            Assert.Equal("Madre", ((AYUDA_FUNERAL)((ViewResult)Get<AFUNERALController>("Edit", clave)).Model).NOMBRE_FALLECIDO);
            // The edit posts every column, including TIPO_PAGO_SOCIO and ROC. The database check
            // below then finds them unchanged at 186 and "R-186".
            var editado = (RedirectToRouteResult)Post<AFUNERALController>("Edit", new
            {
                PERIODO = "012088", SOCIO = socio, TIPO_PAGO = 186, TIPO_PAGO_SOCIO = 186, PARENTESCO = 4,
                FECHA_OCURRENCIA = new DateTime(2088, 1, 6), NOMBRE_FALLECIDO = "Madre del socio", USUARIO_CREACION = "admin", APLICADO = "S", ROC = "R-186", CONSECUTIVO = "FUNERAL"
            });
            Assert.Equal("Index", editado.RouteValues["action"]);
            using (var db = new QuadeVanEntities())
            {
                var evento = db.AYUDA_FUNERAL.Find("012088", socio, 186);
                Assert.Equal("Madre del socio", evento.NOMBRE_FALLECIDO);
                Assert.Equal(186, evento.TIPO_PAGO_SOCIO);
                Assert.Equal("R-186", evento.ROC);
            }

            Assert.Equal("Madre del socio", ((AYUDA_FUNERAL)((ViewResult)Get<AFUNERALController>("Delete", clave)).Model).NOMBRE_FALLECIDO);
            // Deleting once removes the event and its charge. A second delete of the same key
            // returns HttpNotFoundResult, proving the row is gone.
            Post<AFUNERALController>("Delete", null, clave);
            Assert.IsType<HttpNotFoundResult>(Post<AFUNERALController>("Delete", null, clave));
            Assert.Equal(0, Scalar("SELECT COUNT(*)::int FROM \"AYUDA_FUNERAL\" WHERE \"TIPO_PAGO\" = 186"));
            Assert.Equal(0, Scalar("SELECT COUNT(*)::int FROM \"AYUDA_FUNERAL_DET\" WHERE \"TIPO_PAGO\" = 186"));
        }

        [Fact]
        public void The_report_form_sends_the_pay_type_periods_and_state_to_the_report()
        {
            var reporte = (ViewResult)Get<AFUNERALController>("Reporte");
            // The form fields PpInicio, PpFin and Actividad reach the report as the route values
            // pInicio, pFin and actividad.
            var result = (RedirectToRouteResult)Post<AFUNERALController>("PagosAyudaFuneral", new { pago = 1, PpInicio = "01/2088", PpFin = "02/2088", Actividad = "Pagados" });

            Assert.Equal(new[] { "Pendiente", "Pagados" }, ((SelectList)reporte.ViewData["Actividad"]).Select(i => i.Text));
            Assert.Equal("01/2088", result.RouteValues["pInicio"]);
            Assert.Equal("02/2088", result.RouteValues["pFin"]);
            Assert.Equal("Pagados", result.RouteValues["actividad"]);
            Assert.IsType<ViewResult>(Get<AFUNERALController>("V_FormatoAyuda"));
        }

        /// <summary>
        /// The fields are named after the AYUDA_FUNERAL columns and posted as the event form.
        /// TIPO_PAGO_SOCIO equals the pay type, the relationship is always 3 and the date is fixed
        /// at 3 January 2088, which leaves the member, pay type, period text and deceased's name to
        /// each test.
        /// </summary>
        private static object Evento(int socio, int pago, string periodo, string fallecido)
        {
            return new
            {
                SOCIO = socio, TIPO_PAGO = pago, TIPO_PAGO_SOCIO = pago, PERIODO = periodo, PARENTESCO = 3,
                FECHA_OCURRENCIA = new DateTime(2088, 1, 3), NOMBRE_FALLECIDO = fallecido
            };
        }

        /// <summary>Period numero/2088 of pay type pago, made with the pay type when missing.</summary>
        private static void Periodo(int pago, string numero, string estado)
        {
            // ON CONFLICT DO NOTHING lets this helper and Socio both make pay type pago, in any
            // order and more than once. The period ID is numero followed by the year, so "01"
            // gives "012088". The dates are the same for every numero.
            Sql("INSERT INTO \"TIPO_PAGO\" (\"ID\", \"DESCRIPCION\", \"DIAS\") VALUES ({0}, {1}, 14) ON CONFLICT DO NOTHING", pago, "Prueba funeral " + pago);
            Sql("INSERT INTO \"PERIODO\" (\"ID\", \"TIPO_PAGO\", \"NUMERO\", \"YEAR\", \"FECHA_DESDE\", \"FECHA_HASTA\", \"FECHA_PAGO\", \"ESTADO\") " +
                "VALUES ({0}, {1}, {2}, '2088', '2088-01-01', '2088-01-14', '2088-01-15', {3})", numero + "2088", pago, numero, estado);
        }

        /// <summary>
        /// A null funeral stores NULL in AYUDA_FUNERAL, and baja sets a leaving date of 1 January
        /// 2087, before every period of 2088. The helper returns the new member's ID.
        /// </summary>
        private static int Socio(int pago, string funeral = null, bool baja = false)
        {
            Sql("INSERT INTO \"TIPO_PAGO\" (\"ID\", \"DESCRIPCION\", \"DIAS\") VALUES ({0}, {1}, 14) ON CONFLICT DO NOTHING", pago, "Prueba funeral " + pago);
            return Scalar("INSERT INTO \"PERSONA\" (\"NOMBRES\", \"FECHA_INGRESO\", \"FECHA_BAJA\", \"CUOTA_AHORRO\", \"SALARIO\", \"TIPO_PAGO\", \"AGENCIA\", \"AYUDA_FUNERAL\") " +
                "VALUES ('Socio funeral', '2080-01-01', {0}, 100, 900, {1}, 1, {2}) RETURNING \"ID\"",
                baja ? (object)new DateTime(2087, 1, 1) : DBNull.Value, pago, (object)funeral ?? DBNull.Value);
        }
    }
}
