/*
 * Seeds members, periods, loans, instalments, savings and contributions with parameterised SQL,
 * then calls the loan-request and loan actions through Mvc.Post, or SolicitudLogic directly, and
 * checks the JSON reply or the ESTADO_CUENTA rows written. The helpers at the end each insert one
 * row; where a later step needs the row, they return its generated ID through Insert, which
 * appends RETURNING "ID" to the statement. Ahorro reads back the savings account that exists once
 * the member is inserted. Some tests date their periods from DateTime.Today, so that the actions
 * that look for today's period find the ones seeded here.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Controllers;
using QuadeVan.Models;
using QuadeVan.Models.LogicaNegocio;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuadeVan.Tests
{
    using static Db;
    using static Mvc;

    /// <summary>
    /// The loan, period and savings functions of db/functions/prestamos.sql, reached through the actions and
    /// SolicitudLogic methods that call them. Each test uses pay types (81 to 86) and period years of its own, so the
    /// periods it opens "today" are seen by no other test.
    /// </summary>
    public class PrestamosProcedureTests
    {
        [Fact]
        public void Simulator_member_data_uses_the_period_of_today_its_instalments_and_extra_savings()
        {
            DateTime hoy = DateTime.Today;
            TipoPago(81, "Catorcenal prueba 81");
            TipoPago(82, "Catorcenal prueba 82");
            // Period 05/2071 of the member's own pay type spans today, from three days before to
            // three days after.
            Periodo("05", "2071", 81, hoy.AddDays(-3), hoy.AddDays(3));
            Periodo("06", "2071", 82, hoy.AddDays(-1), hoy.AddDays(1));               // also holds today: other pay type
            // Entry is the first of the month, 3 years and 2 months back, at 15:30.
            DateTime ingreso = new DateTime(hoy.Year, hoy.Month, 1).AddYears(-3).AddMonths(-2).AddHours(15.5);
            // A one-day period on the entry date; the 15:30 entry lies after this midnight
            // FECHA_HASTA, so finding "01/2068" shows the match is made on the date alone.
            Periodo("01", "2068", 81, ingreso.Date, ingreso.Date);                   // FECHA_HASTA at midnight
            // Salary 2000 and savings quota 50 drive both the capacity and the suggested quota
            // below.
            int socio = Socio(81, ingreso, salario: 2000m, cuotaAhorro: 50m);

            int activo = Prestamo(socio, 6, 81);
            Cuota(activo, 1, hoy, 120m, "S");                   // paid: no longer due
            Cuota(activo, 2, hoy.AddDays(1), 120m, "N");        // due in 05/2071
            Cuota(activo, 3, hoy.AddDays(20), 120m, "N");       // due in a later period
            Cuota(Prestamo(socio, 7, 81), 1, hoy, 999m, "N");   // restructured loan
            int ahorro = Ahorro(socio);
            // Only the extraordinary deposits of 052071 count, 30 + 20 = 50; the ordinary 50, the
            // withdrawal 'S' of 25 and the 40 of 042071 are left out.
            Sql("INSERT INTO \"AHORRO_DETALLE\" (\"AHORRO\", \"TRANSACCION\", \"MONTO\", \"MONEDA\", \"FECHA_TRANSACCION\", \"EXTRAORDINARIO\", \"PERIODO\", \"TIPO_PAGO\") VALUES " +
                "({0}, 'E', 30, 1, now(), true, '052071', 81), ({0}, 'E', 20, 1, now(), true, '052071', 81), " +
                "({0}, 'E', 50, 1, now(), false, '052071', 81), ({0}, 'S', 25, 1, now(), true, '052071', 81), ({0}, 'E', 40, 1, now(), true, '042071', 81)", ahorro);

            var r = Json(Mvc.Post<Prestamo_SolicitudController>("GetDatoSocio", new { Socio = socio }));

            Assert.True((bool)r["r"], (string)r["m"]);
            Assert.Equal("05/2071", (string)r["FechaPrestamo"]);
            Assert.Equal("01/2068", (string)r["PeriodoRecPrest"]);
            // 40% of 2000 is 800, less the 120 instalment due in the period and the savings quota
            // of 50, which gives 630.
            Assert.Equal(2000m * 0.4m - 120m - 50m, (decimal)r["PorSalario"]);      // instalment due in 05/2071
            Assert.Equal("5.00%", (string)r["Cuota_Sugerida"]);                      // (50 quota + 50 extraordinary) / 2000
            using (var db = new QuadeVanEntities())
            {
                var antiguedad = db.spGetAntiguedadLetras(socio).Single();           // the action discards it
                // Entry on the first of a month 3 years and 2 months back gives 3 years, 2 months
                // and hoy.Day - 1 days; for example, 16 days on the 17th.
                Assert.Equal(new double?[] { 3, 2, hoy.Day - 1 }, new[] { antiguedad.años, antiguedad.meses, antiguedad.dias });
            }
        }

        /// <summary>
        /// Only the loan in state 6 is listed; the one in state 7 with an unpaid 500 is not, so
        /// Single holds.
        /// </summary>
        [Fact]
        public void Active_loans_of_a_member_with_balance_counts_and_last_period()
        {
            TipoPago(81, "Catorcenal prueba 81");
            Periodo("03", "2072", 81, new DateTime(2072, 2, 1), new DateTime(2072, 2, 14));
            Periodo("04", "2072", 81, new DateTime(2072, 2, 15), new DateTime(2072, 2, 28));
            int socio = Socio(81, new DateTime(2015, 1, 1));
            // FECHA_FIN 20 February 2072 falls inside period 04 (15 to 28 February), which gives
            // PPFIN "04/2072".
            int prestamo = Prestamo(socio, 6, 81, total: 332m, plazo: 3, fin: new DateTime(2072, 2, 20));
            Cuota(prestamo, 1, new DateTime(2072, 1, 20), 110m, "S");
            Cuota(prestamo, 2, new DateTime(2072, 2, 5), 110m, "N");
            Cuota(prestamo, 3, new DateTime(2072, 2, 20), 112m, "N");
            Cuota(Prestamo(socio, 7, 81), 1, new DateTime(2072, 2, 5), 500m, "N");

            // The anonymous object's property name, socio, is the posted field name.
            var lista = (JArray)Json(Mvc.Post<Prestamo_SolicitudController>("GetPrestamos", new { socio }))["PrestamosXSocio"];

            var p = (JObject)lista.Single();
            Assert.Equal(prestamo, (int)p["PRESTAMO"]);
            Assert.Equal("Préstamo regular", (string)p["TIPO_PRESTAMO"]);
            // The pending balance is 332 less the paid 110, that is the unpaid 110 + 112 = 222;
            // FECHA_FIN comes back as day/month/year without leading zeros.
            Assert.Equal(new object[] { 332m, 222m, 110m, 3m, 1, 2, "04/2072", "20/2/2072" },
                new object[] { (decimal)p["TOTAL"], (decimal)p["SALDO_PENDIENTE"], (decimal)p["CUOTA"], (decimal)p["PLAZO"],
                               (int)p["CUOTAS_PAGADAS"], (int)p["CUOTAS_PENDIENTES"], (string)p["PPFIN"], (string)p["FECHA_FIN"] });
        }

        [Fact]
        public void Restructuring_data_of_a_loan_is_what_is_left_unpaid()
        {
            TipoPago(81, "Catorcenal prueba 81");
            // Period 02 holds the first unpaid instalment (20 January) and period 04 the last (17
            // February); 3 February lies in neither.
            Periodo("02", "2073", 81, new DateTime(2073, 1, 15), new DateTime(2073, 1, 28));
            Periodo("04", "2073", 81, new DateTime(2073, 2, 12), new DateTime(2073, 2, 25));
            int socio = Socio(81, new DateTime(2015, 1, 1));
            int prestamo = Prestamo(socio, 6, 81);
            Cuota(prestamo, 1, new DateTime(2073, 1, 10), 110m, "S", amortizacion: 99m, interes: 11m);
            Cuota(prestamo, 2, new DateTime(2073, 1, 20), 110m, "N", amortizacion: 100m, interes: 10m);
            Cuota(prestamo, 3, new DateTime(2073, 2, 3), 110m, "N", amortizacion: 101m, interes: 9m);
            Cuota(prestamo, 4, new DateTime(2073, 2, 17), 110m, "N", amortizacion: 102m, interes: 8m);

            // Instalments 2 to 4 are unpaid: principal 100 + 101 + 102 = 303, interest 10 + 9 + 8
            // = 27, count 3.
            var r = Json(Mvc.Post<PrestamosController>("DatoReestructuracion", new { prestamo }));

            Assert.Equal(socio, (int)r["idsocio"]);
            Assert.Equal(3, (int)r["contador"]);
            Assert.Equal(303m, (decimal)r["amortizacion"]);
            Assert.Equal(27m, (decimal)r["intereses"]);
            Assert.Equal("02/2073", (string)r["pdesde"]);
            Assert.Equal("04/2073", (string)r["phasta"]);
        }

        [Fact]
        public void Restructurable_debt_counts_unpaid_instalments_of_active_loans_already_being_paid_less_waived_interest()
        {
            TipoPago(86, "Catorcenal prueba 86");
            int socio = Socio(86, new DateTime(2015, 1, 1));
            // Counts because one instalment is already paid.
            int pagandose = Prestamo(socio, 6, 86);
            Cuota(pagandose, 1, new DateTime(2076, 1, 1), 100m, "S");
            Cuota(pagandose, 2, new DateTime(2076, 1, 15), 100m, "N", interes: 12m);
            // APLICA_INTERES false: its interest of 6 is taken off its 100, which gives the second
            // term of 100 + 94 = 194.
            Cuota(pagandose, 3, new DateTime(2076, 1, 29), 100m, "N", interes: 6m, aplicaInteres: false);
            // No instalment is paid yet, so this loan adds neither to the amount nor to the count.
            Cuota(Prestamo(socio, 6, 86), 1, new DateTime(2076, 1, 15), 500m, "N");   // nothing paid yet
            // State 7 is left out even though it has a paid and an unpaid instalment.
            int reestructurado = Prestamo(socio, 7, 86);
            Cuota(reestructurado, 1, new DateTime(2076, 1, 1), 300m, "S");
            Cuota(reestructurado, 2, new DateTime(2076, 1, 15), 300m, "N");

            Assert.Equal(100m + (100m - 6m), SolicitudLogic.MontoPrestamoRes(socio));
            // Only the loan in state 6 with a paid instalment is counted.
            Assert.Equal(1, SolicitudLogic.CantPrestamoRes(socio));
        }

        [Fact]
        public void Account_statement_of_one_member_for_a_period()
        {
            TipoPago(83, "Catorcenal prueba 83");
            // Period 04 runs from 16 February to 1 March and 05 from 2 to 15 March; pay dates are
            // four days later, 5 and 19 March.
            Periodo("04", "2074", 83, new DateTime(2074, 2, 16), new DateTime(2074, 3, 1));
            Periodo("05", "2074", 83, new DateTime(2074, 3, 2), new DateTime(2074, 3, 15));
            // Entry on 20 February 2074 falls in period 04, which gives PERIODOINGRESO "04/2074"
            // and FECHAPAGOINGRESO 5 March.
            int socio = Socio(83, new DateTime(2074, 2, 20), cuotaAhorro: 45m);
            // The stored balance is reported as ACUMULADO_AHORRO 900, whatever the detail rows add
            // up to.
            Sql("UPDATE \"AHORRO\" SET \"SALDO_ACTUAL\" = 900 WHERE \"SOCIO\" = {0}", socio);
            // One ordinary deposit of 45 in each period and a withdrawal of 20 in 05; both
            // AHORRO_CUOTA and AHORRO_APLICACION come out as 45.
            Sql("INSERT INTO \"AHORRO_DETALLE\" (\"AHORRO\", \"TRANSACCION\", \"MONTO\", \"MONEDA\", \"FECHA_TRANSACCION\", \"EXTRAORDINARIO\", \"PERIODO\", \"TIPO_PAGO\") VALUES " +
                "({0}, 'E', 45, 1, now(), false, '052074', 83), ({0}, 'E', 45, 1, now(), false, '042074', 83), ({0}, 'S', 20, 1, now(), false, '052074', 83)", Ahorro(socio));
            // Two contributions of 350, with IDs 7400001 (04, paid) and 7400002 (05, unpaid); the
            // statement shows 350 as both quota and accumulated amount.
            Sql("INSERT INTO \"APORTACION_DETALLE\" (\"ID\", \"APORTACION\", \"CUOTA\", \"MONTO\", \"FECHA_TRANSACCION\", \"ANIO\", \"PERIODO\", \"TIPO_PAGO\", \"PAGADO\") " +
                "SELECT 7400000 + n, \"ID\", n, 350, now(), 2074, p, 83, pagado FROM \"APORTACION\", " +
                "(VALUES (1, '042074', 'S'), (2, '052074', 'N')) v(n, p, pagado) WHERE \"SOCIO\" = {0}", socio);
            // The earlier loan of 600 is granted in 04; its paid 110 instalment tagged 052074
            // becomes ABONO_PRESTAMOS.
            int anterior = Prestamo(socio, 6, 83, periodo: "042074", monto: 600m);
            Cuota(anterior, 1, new DateTime(2074, 3, 10), 110m, "S", periodo: "052074", amortizacion: 100m);
            // The two unpaid principals of 250 each add up to the expected SALDO_PRESTAMOS of 500.
            Cuota(anterior, 2, new DateTime(2074, 3, 24), 260m, "N", amortizacion: 250m);
            Cuota(anterior, 3, new DateTime(2074, 4, 7), 260m, "N", amortizacion: 250m);
            // A loan of 300 granted in 05 gives PRESTAMOS_NEW 300 and adds nothing to
            // SALDO_PRESTAMOS.
            Prestamo(socio, 6, 83, periodo: "052074", monto: 300m);

            // A non-zero SOCIO limits the statement to that member.
            var r = Json(Mvc.Post<PrestamosController>("GenerarEstadoCuenta", new { PERIODO = "05/2074", TIPOPAGO = 83, SOCIO = socio }));

            Assert.True((bool)r["resultado"], (string)r["mensaje"]);
            using (var db = new QuadeVanEntities())
            {
                var e = db.ESTADO_CUENTA.Single(x => x.SOCIO == socio);
                Assert.Equal(new object[] { "052074", "042074", "PP.05/2074", "05/2074", new DateTime(2074, 3, 19), "04/2074", new DateTime(2074, 3, 5), "Catorcenal prueba 83", "Oficina Central", "N" },
                    new object[] { e.PERIODO, e.PERIODOANT, e.PERIODODESC, e.PERIODOACTUALIZADO, e.FECHAPAGOACTUALIZADO, e.PERIODOINGRESO, e.FECHAPAGOINGRESO, e.TIPO_PAGO, e.AGENCIA, e.APLICADO });
                Assert.Equal(new decimal?[] { 350m, 350m, 45m, 45m, 900m, 300m, 110m, 500m },
                    new[] { e.APORTACION_CUOTA, e.ACUMULADO_APORTACION, e.AHORRO_CUOTA, e.AHORRO_APLICACION, e.ACUMULADO_AHORRO, e.PRESTAMOS_NEW, e.ABONO_PRESTAMOS, e.SALDO_PRESTAMOS });
            }
        }

        /// <summary>
        /// SOCIO = 0 writes a statement for every member of the pay type, yet GetEstadoCuenta lists
        /// the period once.
        /// </summary>
        [Fact]
        public void Statements_of_a_whole_pay_type_are_listed_once_per_period()
        {
            TipoPago(84, "Quincenal prueba 84");
            Periodo("07", "2074", 84, new DateTime(2074, 4, 1), new DateTime(2074, 4, 15));
            int uno = Socio(84, new DateTime(2016, 1, 1)), dos = Socio(84, new DateTime(2017, 1, 1));

            var r = Json(Mvc.Post<PrestamosController>("GenerarEstadoCuenta", new { PERIODO = "07/2074", TIPOPAGO = 84, SOCIO = 0 }));
            // GetEstadoCuenta is posted without arguments and returns the list of statements under
            // "estados".
            var lista = (JArray)Json(Mvc.Post<PrestamosController>("GetEstadoCuenta"))["estados"];

            Assert.True((bool)r["resultado"], (string)r["mensaje"]);
            using (var db = new QuadeVanEntities())
                Assert.Equal(new[] { uno, dos }, db.ESTADO_CUENTA.Where(e => e.PERIODO == "072074").Select(e => e.SOCIO).OrderBy(s => s).ToArray());
            // Single over the description checks that the two members' rows appear as one entry.
            var estado = (JObject)lista.Single(e => (string)e["PERIODODESC"] == "PP.07/2074");
            Assert.Equal("Quincenal prueba 84", (string)estado["TIPO_PAGO"]);
            // The applied flag "N" is listed as "No".
            Assert.Equal("No", (string)estado["APLICADO"]);
        }

        [Fact]
        public void Simulator_keeps_todays_period_when_only_another_pay_type_closed_the_same_id()
        {
            DateTime hoy = DateTime.Today;
            TipoPago(87, "Catorcenal prueba 87");
            // The same period ID under pay type 2, a year ago; the Periodo helper always writes
            // 'A', so it is closed by the update that follows.
            Periodo("05", "2077", 2, hoy.AddYears(-1), hoy.AddYears(-1).AddDays(14));    // quincenal, closed
            Periodo("05", "2077", 87, hoy.AddDays(-3), hoy.AddDays(3));
            Sql("UPDATE \"PERIODO\" SET \"ESTADO\" = 'C' WHERE \"ID\" = '052077' AND \"TIPO_PAGO\" = 2");
            int socio = Socio(87, new DateTime(2015, 1, 1));

            var r = Json(Mvc.Post<Prestamo_SolicitudController>("GetDatoSocio", new { Socio = socio }));

            // Only pay type 2's row is closed, so today's 05/2077 of the member's own pay type is
            // still found.
            Assert.Equal("05/2077", (string)r["FechaPrestamo"]);
        }

        [Fact]
        public void Statement_is_refused_only_for_a_period_closed_for_its_own_pay_type()
        {
            TipoPago(89, "Catorcenal prueba 89");
            TipoPago(90, "Quincenal prueba 90");
            Periodo("05", "2078", 89, new DateTime(2078, 3, 2), new DateTime(2078, 3, 15));
            Periodo("05", "2078", 90, new DateTime(2078, 3, 1), new DateTime(2078, 3, 15));
            // Closes 052078 for pay type 90 alone; the row of pay type 89 stays open.
            Sql("UPDATE \"PERIODO\" SET \"ESTADO\" = 'C' WHERE \"ID\" = '052078' AND \"TIPO_PAGO\" = 90");
            int socio = Socio(89, new DateTime(2016, 1, 1));

            var abierto = Json(Mvc.Post<PrestamosController>("GenerarEstadoCuenta", new { PERIODO = "05/2078", TIPOPAGO = 89, SOCIO = socio }));
            var cerrado = Json(Mvc.Post<PrestamosController>("GenerarEstadoCuenta", new { PERIODO = "05/2078", TIPOPAGO = 90, SOCIO = 0 }));

            Assert.True((bool)abierto["resultado"], (string)abierto["mensaje"]);
            // Only the request for pay type 90 is refused, with the closed-period message.
            Assert.Equal("El periodo se encuentra cerrado", (string)cerrado["mensaje"]);
        }

        // ---- data helpers (plain SQL, values as parameters) ----

        private static int Insert(string sql, params object[] args)
        {
            return Scalar(sql + " RETURNING \"ID\"", args);
        }

        private static void TipoPago(int id, string descripcion)
        {
            // Every period here lasts 14 days, and ON CONFLICT DO NOTHING lets each test repeat
            // the insert for a pay type another test already created.
            Sql("INSERT INTO \"TIPO_PAGO\" (\"ID\", \"DESCRIPCION\", \"DIAS\") VALUES ({0}, {1}, 14) ON CONFLICT DO NOTHING", id, descripcion);
        }

        private static void Periodo(string numero, string year, int tipoPago, DateTime desde, DateTime hasta)
        {
            // The pay date is four days after the end; ID joins number and year ("05" + "2071" =
            // "052071"), and DESCRIPCION reads "PP.05/2071".
            DateTime pago = hasta.AddDays(4);
            Sql("INSERT INTO \"PERIODO\" (\"ID\", \"TIPO_PAGO\", \"NUMERO\", \"YEAR\", \"FECHA_DESDE\", \"FECHA_HASTA\", \"FECHA_PAGO\", \"ESTADO\", \"DESCRIPCION\") " +
                "VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, 'A', {7})", numero + year, tipoPago, numero, year, desde, hasta, pago, "PP." + numero + "/" + year);
        }

        private static int Socio(int tipoPago, DateTime ingreso, decimal salario = 1000m, decimal cuotaAhorro = 20m)
        {
            // The pay type fills NO_EMPLEADO and the name as well, so members of one pay type
            // share them; each member gets AGENCIA 1.
            return Insert("INSERT INTO \"PERSONA\" (\"NO_EMPLEADO\", \"NOMBRES\", \"FECHA_INGRESO\", \"CUOTA_AHORRO\", \"SALARIO\", \"TIPO_PAGO\", \"AGENCIA\") " +
                "VALUES ('E-' || {0}, 'Socio de prueba ' || {0}, {1}, {2}, {3}, {0}, 1)", tipoPago, ingreso, cuotaAhorro, salario);
        }

        private static int Ahorro(int socio)
        {
            // Single throws when the member has no savings account or more than one.
            using (var db = new QuadeVanEntities())
                return db.AHORRO.Single(a => a.SOCIO == socio).ID;
        }

        private static int Prestamo(int socio, int estado, int tipoPago, decimal total = 0m, int plazo = 1, DateTime? fin = null, string periodo = null, decimal monto = 0m)
        {
            // FECHA_INICIO, FECHA_FIN and FECHA_PAGO all take fin, which defaults to 1 January
            // 2070; TIPO_PRESTAMO is 1, and a null period is sent as DBNull.Value.
            return Insert("INSERT INTO \"PRESTAMO\" (\"SOCIO\", \"TIPO_PRESTAMO\", \"FECHA_INICIO\", \"FECHA_FIN\", \"FECHA_PAGO\", \"MONTO\", \"PLAZO\", \"MONEDA\", \"REFERENCIA\", " +
                "\"ESTADO\", \"INTERES_PRINCIPAL\", \"TASA_INTERES\", \"TOTAL\", \"TIPO_PAGO\", \"PERIODO\") VALUES ({0}, 1, {1}, {1}, {1}, {2}, {3}, 1, 1, {4}, 0, 1, {5}, {6}, {7})",
                socio, fin ?? new DateTime(2070, 1, 1), monto, plazo, estado, total, tipoPago, (object)periodo ?? DBNull.Value);
        }

        private static void Cuota(int prestamo, int n, DateTime fecha, decimal cuota, string pagada, string periodo = null,
                                  decimal? amortizacion = null, decimal interes = 0m, bool aplicaInteres = true)
        {
            // FECHA is used as given; AMORTIZACION defaults to cuota - interes, for example 100 -
            // 12 = 88, and SALDO_PRINCIPAL is 0.
            Sql("INSERT INTO \"PRESTAMO_DETALLE\" (\"PRESTAMO\", \"FECHA\", \"CANT_CUOTA\", \"CUOTA\", \"AMORTIZACION\", \"INTERES\", \"SALDO_PRINCIPAL\", \"PAGADA\", \"APLICA_INTERES\", \"PERIODO\") " +
                "VALUES ({0}, {1}, {2}, {3}, {4}, {5}, 0, {6}, {7}, {8})",
                prestamo, fecha, n, cuota, amortizacion ?? cuota - interes, interes, pagada, aplicaInteres, (object)periodo ?? DBNull.Value);
        }
    }
}
