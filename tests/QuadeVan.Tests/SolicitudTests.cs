/*
 * Runs the loan-application actions of Prestamo_SolicitudController, plus one action of
 * CajaRapidaController, end to end. Each test first seeds its own rows with plain parameterized
 * SQL through the internal helpers at the bottom: pay type, loan configuration, period, members
 * and saved applications. It then posts or gets through the Mvc helper and checks both the
 * returned JSON or view model and the rows left in the database.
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
    /// The loan-application jobs of Prestamo_SolicitudController. Each test has a pay type of its own (1001 to 1009)
    /// with its loan configuration and periods, and its own members.
    /// </summary>
    public class SolicitudTests
    {
        [Fact]
        public void Filing_saves_an_application_that_passes_every_rule_and_refuses_one_that_breaks_a_rule()
        {
            // Pay type 1001 lasts 14 days. Loan types 1 and 3 get their configurations under IDs
            // 10011 and 10013 (see Config).
            TipoPago(1001, 14);
            Config(1, 1001, 0.7m, 36, 26);
            Config(3, 1001, 2m, 10, 26);
            // Period number 25 of 2081 is stored with ID "252081", the value the Create posts
            // below send as PERIODO.
            Periodo("25", "2081", 1001, new DateTime(2081, 12, 1), new DateTime(2081, 12, 14));
            // This member joined 20 months ago, while the guarantor joined 5 years ago and nuevo
            // only 6 months ago, which is too recent to act as guarantor.
            int socio = Socio(1001, DateTime.Today.AddMonths(-20), salario: 20000m, ahorro: 5000m);
            int fiador = Socio(1001, DateTime.Today.AddYears(-5));
            int nuevo = Socio(1001, DateTime.Today.AddMonths(-6));

            // Single() also asserts that GetPeriodos returns exactly one period for pay type 1001.
            var periodos = JArray.FromObject(((JsonResult)Post<Prestamo_SolicitudController>("GetPeriodos", new { tipo_pago = 1001 })).Data);
            var guardada = Json(Post<Prestamo_SolicitudController>("Create", Solicitud(socio, fiador, 1001, (string)periodos.Single()["Value"], 10000m)));
            var fiadorNuevo = Json(Post<Prestamo_SolicitudController>("Create", Solicitud(socio, nuevo, 1001, "252081", 10000m)));
            // A loan of 500000 against a salary of 20000 fails the 40% payment-capacity rule.
            var excede = Json(Post<Prestamo_SolicitudController>("Create", Solicitud(socio, fiador, 1001, "252081", 500000m)));
            // Socio's default salary is 1000, so 40% of it gives a capacity of 400.
            int ahorrador = Socio(1001, DateTime.Today.AddMonths(-20));        // no debt, but 350 of the 400 of capacity go to savings
            // This overrides the savings instalment of 20 that Socio writes.
            Sql("UPDATE \"PERSONA\" SET \"CUOTA_AHORRO\" = 350 WHERE \"ID\" = {0}", ahorrador);
            // A quick loan of type 3 for 300 at 2% over 2 periods does not fit in the 50 of
            // capacity left.
            var rapida = Json(Post<Prestamo_SolicitudController>("Create", Solicitud(ahorrador, fiador, 1001, "252081", 300m, tipoPrestamo: 3, plazo: 2m)));

            Assert.True((bool)guardada["r"], (string)guardada["m"]);
            // The saved application is in state 1, belongs to the member and keeps period
            // "252081".
            Assert.Equal(1, Scalar("SELECT \"ESTADO\" FROM \"PRESTAMO_SOLICITUD\" WHERE \"ID\" = {0} AND \"SOCIO\" = {1} AND \"PERIODO\" = '252081'", (int)guardada["prestamoKey"], socio));
            // A refused application returns r false and a prestamoKey of 0.
            Assert.Equal(new object[] { false, 0 }, new object[] { (bool)fiadorNuevo["r"], (int)fiadorNuevo["prestamoKey"] });
            Assert.EndsWith("El fiador no tiene la antiguedad suficiente.", (string)fiadorNuevo["m"]);   // after the exchange-rate warning, if any
            Assert.EndsWith("El socio excede el 40% de su salario, no tiene capacidad de pago suficiente.", (string)excede["m"]);
            Assert.EndsWith("El socio excede el 40% de su salario, no tiene capacidad de pago suficiente.", (string)rapida["m"]);
            // Only the first application was stored; none of the refused posts left a row.
            Assert.Equal(1, Scalar("SELECT count(*)::int FROM \"PRESTAMO_SOLICITUD\" WHERE \"SOCIO\" = {0}", socio));
        }

        [Fact]
        public void Applications_are_listed_shown_and_deleted()
        {
            TipoPago(1002, 14);
            // Guardada inserts the application directly in state 1, so this test does not depend
            // on the Create rules.
            int socio = Socio(1002, new DateTime(2015, 1, 1)), fiador = Socio(1002, new DateTime(2014, 1, 1));
            int id = Guardada(socio, fiador, 1);

            var lista = (List<PRESTAMO_SOLICITUD>)((ViewResult)Get<Prestamo_SolicitudController>("Index")).Model;
            var detalle = (PRESTAMO_SOLICITUD)((ViewResult)Get<Prestamo_SolicitudController>("Details", new { id })).Model;
            var borrar = (PRESTAMO_SOLICITUD)((ViewResult)Get<Prestamo_SolicitudController>("Delete", new { id })).Model;
            // The delete confirmation is posted with the id in the query string, not in the form.
            var borrada = Post<Prestamo_SolicitudController>("Delete", query: new { id });

            Assert.Contains(lista, s => s.ID == id);
            Assert.Equal(new[] { socio, fiador, id }, new[] { detalle.SOCIO, detalle.FIADOR.Value, borrar.ID });
            // An id of -1 matches no row, so Details returns not found.
            Assert.IsType<HttpNotFoundResult>(Get<Prestamo_SolicitudController>("Details", new { id = -1 }));
            Assert.Equal("Index", ((RedirectToRouteResult)borrada).RouteValues["action"]);
            Assert.Equal(0, Scalar("SELECT count(*)::int FROM \"PRESTAMO_SOLICITUD\" WHERE \"ID\" = {0}", id));
        }

        [Fact]
        public void Sending_to_the_committee_opens_its_approval_and_denying_does_not()
        {
            TipoPago(1003, 14);
            int socio = Socio(1003, new DateTime(2015, 1, 1)), fiador = Socio(1003, new DateTime(2014, 1, 1));
            // Both applications start in state 1. One is moved to state 2 and the other to state
            // 5.
            int enviada = Guardada(socio, fiador, 1), denegada = Guardada(socio, fiador, 1);

            var modelo = (QuadeVan.Models.ViewModels.SolicitudViewModel)((ViewResult)Get<Prestamo_SolicitudController>("Edit", new { id = enviada })).Model;
            var r2 = Json(Post<Prestamo_SolicitudController>("Edit", new { ID = enviada, ESTADO_PRESTAMO = 2 }));
            var r5 = Json(Post<Prestamo_SolicitudController>("Edit", new { ID = denegada, ESTADO_PRESTAMO = 5 }));

            // The names show the ID suffix that Socio writes into NOMBRES.
            Assert.Equal(new[] { "Socio de prueba " + socio, "Socio de prueba " + fiador }, new[] { modelo.NOMBRE_SOCIO, modelo.NOMBRE_FIADOR });
            Assert.True((bool)r2["r"] && (bool)r5["r"]);
            // The state change also stamps 'admin' as the modifying user.
            Assert.Equal(2, Scalar("SELECT \"ESTADO\" FROM \"PRESTAMO_SOLICITUD\" WHERE \"ID\" = {0} AND \"USUARIO_MODIFICACION\" = 'admin'", enviada));
            Assert.Equal(5, Scalar("SELECT \"ESTADO\" FROM \"PRESTAMO_SOLICITUD\" WHERE \"ID\" = {0}", denegada));
            // Moving to state 2 opens exactly one active approval with zero votes and source 'C'.
            Assert.Equal(1, Scalar("SELECT count(*)::int FROM \"APROBACION\" WHERE \"ID_PRESTAMO_SOLICITUD\" = {0} AND \"ACTIVO\" AND \"CANTIDAD_VOTO\" = 0 AND \"FUENTE\" = 'C'", enviada));
            // State 5 creates no approval row.
            Assert.Equal(0, Scalar("SELECT count(*)::int FROM \"APROBACION\" WHERE \"ID_PRESTAMO_SOLICITUD\" = {0}", denegada));
        }

        [Fact]
        public void Editing_an_unknown_application_is_not_found()
        {
            Assert.IsType<HttpNotFoundResult>(Get<Prestamo_SolicitudController>("Edit", new { id = -1 }));
            // The POST reports the unknown ID as a JSON message, not as a not-found result.
            Assert.Equal("Error al editar solicitud", (string)Json(Post<Prestamo_SolicitudController>("Edit", new { ID = -1, ESTADO_PRESTAMO = 2 }))["m"]);
        }

        [Fact]
        public void Simulation_saves_the_schedule_with_the_rate_of_the_members_pay_type()
        {
            // Pay type 1004 lasts 15 days, and loan type 2 is configured at 0.9 interest, a
            // maximum term of 12 and 24 instalments a year.
            TipoPago(1004, 15);
            Config(2, 1004, 0.9m, 12, 24);
            Periodo("07", "2082", 1004, new DateTime(2082, 4, 1), new DateTime(2082, 4, 15));
            int socio = Socio(1004, DateTime.Today.AddMonths(-20), salario: 12000m);

            // The salary and balance fields are posted as formatted text, as the form sends them.
            var r = Json(Post<Prestamo_SolicitudController>("Disponibilidad_Credito", new
            {
                Socio = socio, Derecho = "1.5x1", DescPeriodo = "07/2082", Salario = "12,000.00", Cuota_Ahorro = "300.00",
                Saldo_Ahorro = "0.00", Saldo_Deuda = "0.00", Saldo_Aportacion = "0.00", TipoPrestamo = 2, Monto_Solicitado = 6000m, Plazo = 6
            }));

            Assert.True((bool)r["r"], (string)r["m"]);
            using (var db = new QuadeVanEntities())
            {
                int id = (int)r["tempKey"];
                var temp = db.PRESTAMO_TEMP.Single(t => t.ID == id);
                var cuotas = db.PRESTAMO_DETALLE_TEMP.Where(d => d.PRESTAMO == id).OrderBy(d => d.CANT_CUOTA).ToList();
                // A Plazo of 6 with 24 instalments a year gives 12 instalments. The first
                // instalment falls on 2082-04-30, which is the period end of 04-15 plus the pay
                // type's 15 days.
                Assert.Equal(new object[] { socio, 0.9m, "072082", 12, new DateTime(2082, 4, 30) },
                    new object[] { temp.SOCIO, temp.TASA_INTERES, temp.PERIODO, cuotas.Count, cuotas[0].FECHA });
                // A rate of 0.9 is applied as 0.9% per instalment, so the first interest is 6000 ×
                // 0.009 = 54.
                Assert.Equal(6000m * 0.009m, cuotas[0].INTERES);
            }
        }

        [Fact]
        public void First_payment_dates_come_from_the_period_of_the_members_own_pay_type()
        {
            TipoPago(1005, 14);
            TipoPago(1006, 15);
            Config(2, 1006, 0.9m, 12, 24);
            Config(3, 1006, 2m, 10, 24);
            // Both pay types get a period "23/2083". The one for 1005 would give 2083-12-03 + 14 =
            // 2083-12-17, so only a date taken from 1006's row matches the expected value.
            Periodo("23", "2083", 1005, new DateTime(2083, 11, 20), new DateTime(2083, 12, 3));   // the other pay type's row, first
            Periodo("23", "2083", 1006, new DateTime(2083, 12, 1), new DateTime(2083, 12, 15));
            int socio = Socio(1006, DateTime.Today.AddMonths(-20), salario: 12000m);

            var simulacion = Json(Post<Prestamo_SolicitudController>("Disponibilidad_Credito", new
            {
                Socio = socio, Derecho = "1.5x1", DescPeriodo = "23/2083", Salario = "12,000.00", Cuota_Ahorro = "300.00",
                Saldo_Ahorro = "0.00", Saldo_Deuda = "0.00", Saldo_Aportacion = "0.00", TipoPrestamo = 2, Monto_Solicitado = 600m, Plazo = 6
            }));
            // The quick-cash controller takes numeric fields and the compact period "232083", and
            // it answers with result, mensaje and prestamo instead of r, m and tempKey.
            var rapida = Json(Post<CajaRapidaController>("Disponibilidad_Credito", new
            {
                Socio = socio, Salario = 12000m, Cuota_Ahorro = 25m, TipoPago = 1006, TipoPrestamo = 3, derecho = "1.5x1", periodo = "232083", Monto_solicitado = 600m, plazo = 2, TIPO_DEDUCCION = 1
            }));

            Assert.True((bool)simulacion["r"], (string)simulacion["m"]);
            Assert.True((bool)rapida["result"], (string)rapida["mensaje"]);
            using (var db = new QuadeVanEntities())
            {
                int temp = (int)simulacion["tempKey"], prestamo = (int)rapida["prestamo"];
                // 2083-12-30 is the 1006 period end of 12-15 plus its 15 days. Both the simulation
                // and the quick-cash loan must start on this date.
                Assert.Equal(new DateTime(2083, 12, 30), db.PRESTAMO_DETALLE_TEMP.Where(d => d.PRESTAMO == temp).Min(d => d.FECHA));
                Assert.Equal(new DateTime(2083, 12, 30), db.PRESTAMO_TEMP.Single(p => p.ID == prestamo).FECHA_INICIO);
            }
        }

        [Theory]
        [InlineData("ColocacionPrestamos")]
        [InlineData("SaldosPorAgencia")]
        [InlineData("SolicitudesAprobadasDenenegadas")]
        [InlineData("Cartera")]
        public void Period_range_forms_redirect_to_their_report_with_the_period_texts(string accion)
        {
            // The value of pago is posted but not asserted on.
            var r = (RedirectToRouteResult)Post<Prestamo_SolicitudController>(accion, new { PpInicio = "01/2026", PpFin = "05/2026", pago = 2 });

            // Each form redirects to the action of the same name, carrying PpInicio and PpFin
            // unchanged as pInicio and pFin.
            Assert.Equal(new object[] { accion, "Prestamo_Solicitud", "01/2026", "05/2026" },
                new[] { r.RouteValues["action"], r.RouteValues["controller"], r.RouteValues["pInicio"], r.RouteValues["pFin"] });
        }

        // ---- data helpers (plain SQL, values as parameters); the loan tests use them too ----

        internal static void TipoPago(int id, int dias)
        {
            // ON CONFLICT DO NOTHING lets several tests call this with the same id. The row
            // written first keeps its days value.
            Sql("INSERT INTO \"TIPO_PAGO\" (\"ID\", \"DESCRIPCION\", \"DIAS\") VALUES ({0}, 'Pago de prueba ' || {0}, {1}) ON CONFLICT DO NOTHING", id, dias);
        }

        /// <summary>
        /// The row ID is tipoPago × 10 + tipoPrestamo, so Config(2, 1004, …) writes ID 10042, and a
        /// repeated call leaves the first row in place. PLAZO_MINIMO is always 1.
        /// </summary>
        internal static void Config(int tipoPrestamo, int tipoPago, decimal interes, decimal plazoMaximo, int cuotasAlAnio)
        {
            Sql("INSERT INTO \"PRESTAMO_CONFIG\" (\"ID\", \"TIPO_PRESTAMO\", \"TIPO_PAGO\", \"INTERES\", \"PLAZO_MINIMO\", \"PLAZO_MAXIMO\", \"CUOTA_X_YEAR\") " +
                "VALUES ({1} * 10 + {0}, {0}, {1}, {2}, 1, {3}, {4}) ON CONFLICT DO NOTHING", tipoPrestamo, tipoPago, interes, plazoMaximo, cuotasAlAnio);
        }

        /// <summary>
        /// The ID is the number followed by the year, for example "07" and "2082" give "072082".
        /// The payment date equals FECHA_HASTA, the state is 'A', and the description has the form
        /// "PP.07/2082".
        /// </summary>
        internal static void Periodo(string numero, string year, int tipoPago, DateTime desde, DateTime hasta)
        {
            Sql("INSERT INTO \"PERIODO\" (\"ID\", \"TIPO_PAGO\", \"NUMERO\", \"YEAR\", \"FECHA_DESDE\", \"FECHA_HASTA\", \"FECHA_PAGO\", \"ESTADO\", \"DESCRIPCION\") " +
                "VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {5}, 'A', {6}) ON CONFLICT DO NOTHING", numero + year, tipoPago, numero, year, desde, hasta, "PP." + numero + "/" + year);
        }

        /// <summary>
        /// Every member of the same pay type gets the same employee number and ID card, 'E-' and
        /// 'C-' followed by the pay type. The savings instalment is 20, the agency is 1, and the
        /// salary defaults to 1000.
        /// </summary>
        internal static int Socio(int tipoPago, DateTime ingreso, decimal salario = 1000m, decimal ahorro = 1000m)
        {
            int id = Scalar("INSERT INTO \"PERSONA\" (\"NO_EMPLEADO\", \"CEDULA\", \"NOMBRES\", \"FECHA_INGRESO\", \"CUOTA_AHORRO\", \"SALARIO\", \"TIPO_PAGO\", \"AGENCIA\") " +
                "VALUES ('E-' || {0}, 'C-' || {0}, 'Socio de prueba', {1}, 20, {2}, {0}, 1) RETURNING \"ID\"", tipoPago, ingreso, salario);
            // The name is suffixed with the new ID so that tests can tell members apart by name.
            Sql("UPDATE \"PERSONA\" SET \"NOMBRES\" = 'Socio de prueba ' || \"ID\" WHERE \"ID\" = {0}", id);
            // This sets the balance of the member's AHORRO row. If there is no such row, the
            // UPDATE changes nothing.
            Sql("UPDATE \"AHORRO\" SET \"SALDO_ACTUAL\" = {1} WHERE \"SOCIO\" = {0}", id, ahorro);
            return id;
        }

        /// <summary>
        /// The property names match the fields of the Create form. The currency is always 2, and
        /// the application is dated today.
        /// </summary>
        internal static object Solicitud(int socio, int fiador, int tipoPago, string periodo, decimal monto, int tipoPrestamo = 1, decimal plazo = 12m)
        {
            return new
            {
                SOCIO = socio, FIADOR = fiador, TIPO_PRESTAMO = tipoPrestamo, TIPO_PAGO = tipoPago, PERIODO = periodo, FECHA_SOLICITUD = DateTime.Today,
                MONTO = monto, MONEDA = 2, PLAZO = plazo, RAZON = "Prueba", REFERENCIA = 1
            };
        }

        /// <summary>
        /// Rows are inserted with the given state, skipping the controller's checks. The cast to
        /// object lets ?? choose DBNull.Value when periodo is null, so PERIODO is stored as NULL.
        /// </summary>
        internal static int Guardada(int socio, int fiador, int estado, int tipoPrestamo = 1, decimal monto = 5000m, decimal plazo = 12m, string periodo = null)
        {
            return Scalar("INSERT INTO \"PRESTAMO_SOLICITUD\" (\"SOCIO\", \"FIADOR\", \"TIPO_PRESTAMO\", \"FECHA_SOLICITUD\", \"MONEDA\", \"MONTO\", \"PLAZO\", \"RAZON\", \"REFERENCIA\", \"ESTADO\", \"PERIODO\") " +
                "VALUES ({0}, {1}, {2}, now(), 2, {3}, {4}, 'Prueba', 1, {5}, {6}) RETURNING \"ID\"", socio, fiador, tipoPrestamo, monto, plazo, estado, (object)periodo ?? DBNull.Value);
        }
    }
}
