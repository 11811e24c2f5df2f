/*
 * Tests of the savings screens of AhorroController, all on pay type 141 and its period "012141",
 * which the constructor places around today so that the actions looking up the current period find
 * it. Helpers insert members, loans and instalments with plain SQL. The actions run through
 * Mvc.Get, Mvc.Post or Mvc.Run with a form collection, and their results are read back as JSON and
 * checked against QuadeVanEntities. The expected figures follow from the fixtures: every
 * instalment is 110 (100 principal plus 10 interest), and the asserted limits are 90 % of the
 * balance without open loans and 25 % with one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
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
    /// The savings screens (AhorroController). Every member here has pay type 141 (made here), whose period 01/2141
    /// holds today, so the periods "of today" these actions look up are seen by no other test.
    /// </summary>
    public class AhorroTests
    {
        private const int Pago = 141;
        private const string Periodo = "012141";

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one, and ON
        /// CONFLICT DO NOTHING makes the repeats harmless. The period runs from three days ago to
        /// three days ahead, with payment seven days ahead.
        /// </summary>
        public AhorroTests()
        {
            Sql("INSERT INTO \"TIPO_PAGO\" (\"ID\", \"DESCRIPCION\", \"DIAS\") VALUES ({0}, 'Catorcenal prueba 141', 14) ON CONFLICT DO NOTHING", Pago);
            Sql("INSERT INTO \"PERIODO\" (\"ID\", \"TIPO_PAGO\", \"NUMERO\", \"YEAR\", \"FECHA_DESDE\", \"FECHA_HASTA\", \"FECHA_PAGO\", \"ESTADO\", \"DESCRIPCION\") " +
                "VALUES ({0}, {1}, '01', '2141', {2}, {3}, {4}, 'A', 'PP.01/2141') ON CONFLICT DO NOTHING",
                Periodo, Pago, DateTime.Today.AddDays(-3), DateTime.Today.AddDays(3), DateTime.Today.AddDays(7));
        }

        [Fact]
        public void Index_and_the_account_list_show_each_member_with_the_balance()
        {
            // The Socio helper appends the ID to the employee number and the name, which gives the
            // expected "A-" + socio and "Socio ahorro " + socio.
            int socio = Socio(DateTime.Today.AddYears(-5), saldo: 1234.5m);

            var cuentas = (List<AHORRO>)((ViewResult)Mvc.Get<AhorroController>("Index")).Model;
            var fila = (JObject)((JArray)Json(Mvc.Post<AhorroController>("GetAhorros"))["data"]).Single(c => (int)c["SOCIO"] == socio);

            Assert.Equal("Socio ahorro " + socio, cuentas.Single(c => c.SOCIO == socio).PERSONA.NOMBRES);
            Assert.Equal(1234.5m, (decimal)fila["SALDO"]);
            Assert.Equal("A-" + socio, (string)fila["NO_EMPLEADO"]);
            Assert.IsType<ViewResult>(Mvc.Get<AhorroController>("Historial_Ahorros", new { socio }));
        }

        [Fact]
        public void Member_position_shows_the_period_of_today_the_loans_even_all_paid_the_projection_with_the_periods_deposit_and_the_share_that_may_be_applied()
        {
            // Thirty months since joining gives a cap ("max") of 1500, as in the theory below.
            int socio = Socio(DateTime.Today.AddMonths(-30), saldo: 4000m);
            int prestamo = Prestamo(socio, "N");
            // One unpaid instalment of 110 makes monto_ptmo "110.00" and leaves a projection of
            // 4000 − 110 = 3890.
            Cuota(prestamo, 1, DateTime.Today, "N");
            // An extraordinary deposit of 300 in the current period, which consulta reports as y.
            Sql("INSERT INTO \"AHORRO_DETALLE\" (\"AHORRO\", \"TRANSACCION\", \"MONTO\", \"MONEDA\", \"FECHA_TRANSACCION\", \"EXTRAORDINARIO\", \"PERIODO\", \"TIPO_PAGO\") " +
                "SELECT \"ID\", 'E', 300, 1, now(), true, {1}, {2} FROM \"AHORRO\" WHERE \"SOCIO\" = {0}", socio, Periodo, Pago);
            // A regular deposit of 20 in the same period, which y must not include.
            Sql("INSERT INTO \"AHORRO_DETALLE\" (\"AHORRO\", \"TRANSACCION\", \"MONTO\", \"MONEDA\", \"FECHA_TRANSACCION\", \"EXTRAORDINARIO\", \"PERIODO\", \"TIPO_PAGO\") " +
                "SELECT \"ID\", 'E', 20, 1, now(), false, {1}, {2} FROM \"AHORRO\" WHERE \"SOCIO\" = {0}", socio, Periodo, Pago);

            var dato = Json(Mvc.Post<AhorroController>("GetDatoSocio", new { Socio = socio }));
            var consulta = Json(Mvc.Post<AhorroController>("Consulta_Ahorro", new { socio }));
            var nadie = Json(Mvc.Post<AhorroController>("GetDatoSocio", new { Socio = 0 }));
            // A second member whose only instalment is paid still gets a monto_ptmo, "0.00", so
            // fully paid loans are reported rather than dropped.
            int pagado = Socio(DateTime.Today.AddMonths(-30), saldo: 100m);
            Cuota(Prestamo(pagado, "N"), 1, DateTime.Today, "S");
            Assert.Equal("0.00", (string)Json(Mvc.Post<AhorroController>("GetDatoSocio", new { Socio = pagado }))["monto_ptmo"]);

            Assert.True((bool)dato["existe"], (string)dato["mensaje"]);
            Assert.Equal(new[] { Periodo, "110.00", "4,000.00", "3,890.00" }, new[] { (string)dato["periodo"], (string)dato["monto_ptmo"], (string)dato["ahorro_total"], (string)dato["prox_pagare"] });
            // With a loan open the rate is 0.25, so the permitted amount is 4000 × 0.25 = 1000.
            Assert.Equal(new object[] { 4000d, 0.25d, 1000d, 1500d, 300d }, new object[] { (double)consulta["monto_inicial"], (double)consulta["tasa"],
                (double)consulta["monto_permitido"], (double)consulta["max"], (double)consulta["y"] });
            Assert.Equal("El numero de socio No existe", (string)nadie["mensaje"]);
        }

        /// <summary>
        /// Each case pairs months since joining with the expected cap: 1 gives 0, 3 gives 500, 12
        /// gives 1000, 35 still gives 1500 and 36 reaches 2000.
        /// </summary>
        [Theory]
        [InlineData(1, 0)]
        [InlineData(3, 500)]
        [InlineData(12, 1000)]
        [InlineData(35, 1500)]
        [InlineData(36, 2000)]
        public void Extraordinary_savings_cap_follows_the_months_since_joining(int meses, int maximo)
        {
            int socio = Socio(DateTime.Today.AddMonths(-meses), saldo: 1000m);

            var consulta = Json(Mvc.Post<AhorroController>("Consulta_Ahorro", new { socio }));

            Assert.Equal(maximo, (double)consulta["max"]);
            Assert.Equal(900d, (double)consulta["monto_permitido"]);      // 90 % without loans
        }

        [Fact]
        public void Applying_savings_to_two_loans_pays_the_earliest_instalments_on_one_receipt_once_a_period()
        {
            int socio = Socio(DateTime.Today.AddYears(-4), saldo: 5000m);
            int regular = Prestamo(socio, "N"), retiro = Prestamo(socio, "S");
            // Both loans get instalments due 14, 28 and 42 days ahead, all after the current
            // period ends.
            for (int n = 1; n <= 3; n++) { Cuota(regular, n, DateTime.Today.AddDays(14 * n), "N"); Cuota(retiro, n, DateTime.Today.AddDays(14 * n), "N"); }
            // the first instalment is written again, so a scan without an order no longer meets it first
            Sql("UPDATE \"PRESTAMO_DETALLE\" SET \"INTERES\" = \"INTERES\" WHERE \"CANT_CUOTA\" = 1 AND \"PRESTAMO\" IN ({0}, {1})", regular, retiro);

            // 440 is two instalments of 110 on each of the two loans, well under a quarter of 5000
            // (1250). The aplication[i] keys bind as a list of loans with the number of
            // instalments for each.
            var forma = new NameValueCollection { { "socio", socio.ToString() }, { "periodo", Periodo }, { "tot_aplicar", "440" }, { "motivo", "abono" },
                { "aplication[0].PRESTAMO", regular.ToString() }, { "aplication[0].CANT_CUOTAS", "2" }, { "aplication[1].PRESTAMO", retiro.ToString() }, { "aplication[1].CANT_CUOTAS", "2" } };
            var r = Json(Mvc.Run<AhorroController>("POST", "AplicacionAhorroPtmo", new NameValueCollection(), forma, Admin));
            // The same form posted again in the same period must be refused.
            var otra = Json(Mvc.Run<AhorroController>("POST", "AplicacionAhorroPtmo", new NameValueCollection(), forma, Admin));

            Assert.True((bool)r["status"], (string)r["message"]);
            string roc = (string)r["cons"];
            using (var db = new QuadeVanEntities())
            {
                // The application produces a single receipt in CAJA, carrying the whole 440.
                Assert.Equal(440m, db.CAJA.Single(c => c.SOCIO == socio).DOLAR);
                Assert.Equal(roc, db.APLICACION_AHORRO.Single(a => a.SOCIO == socio).ROC);
                Assert.Equal(440m, db.AHORRO_DETALLE.Single(d => d.AHORRO1.SOCIO == socio && d.TRANSACCION == "S").MONTO);
                // A single debit of 440 leaves 5000 − 440 = 4560.
                Assert.Equal(4560m, db.AHORRO.Single(a => a.SOCIO == socio).SALDO_ACTUAL);
                var pagadas = db.PRESTAMO_DETALLE.Where(d => d.PAGADA == "S" && d.ROC == roc && (d.PRESTAMO == regular || d.PRESTAMO == retiro))
                    .OrderBy(d => d.PRESTAMO).ThenBy(d => d.ID).ToList();
                // The receipt's ROC marks the paid instalments. Numbers 1 and 2 of each loan are
                // paid, so the earliest are taken even after the rewrite above.
                Assert.Equal(new[] { 1, 2, 1, 2 }, pagadas.Select(d => d.CANT_CUOTA));
                Assert.Equal(new[] { true, true, false, false }, pagadas.Select(d => d.APLICA_INTERES));   // interest waived on the withdrawal loan only
                // The recovery lines carry interest of 10 on the regular loan and 0 on the
                // withdrawal loan.
                Assert.Equal(new decimal?[] { 10m, 10m, 0m, 0m }, db.CAJA_DETALLE.Where(d => d.ID_CAJA == roc && d.CONSECUTIVO == "RECUPERACION" && d.PERIODO == Periodo)
                    .OrderBy(d => d.PRESTAMO).ThenBy(d => d.CUOTA).Select(d => d.INTERES).ToArray());
            }
            Assert.False((bool)otra["status"]);
            Assert.Equal("El socio ya hizo uso de su derecho de aplicar ahorros a su deudas en este periodo!", (string)otra["message"]);
        }

        [Fact]
        public void Application_leaves_to_the_payroll_the_instalment_it_already_deducts_this_period()
        {
            int socio = Socio(DateTime.Today.AddYears(-4), saldo: 5000m);
            int prestamo = Prestamo(socio, "N");
            for (int n = 1; n <= 3; n++) Cuota(prestamo, n, DateTime.Today.AddDays(14 * (n - 1)), "N");   // the first falls in 01/2141
            // An unapplied payroll for 01/2141, with a detail row for this member, makes the first
            // instalment count as deducted by payroll. The application of 220 = 2 × 110 therefore
            // pays instalments 2 and 3 instead.
            Sql("INSERT INTO \"PLANILLA\" (\"PERIODO\", \"TIPO_PAGO\", \"APLICADO\") VALUES ({0}, {1}, 'N') ON CONFLICT DO NOTHING", Periodo, Pago);
            Sql("INSERT INTO \"PLANILLA_DETALLE\" SELECT {0}, {1}, {2}, {2}, 0, 20, 0, 100, 10, 110, 0, 0, 0, 0, 0, 0, 0, 0, 1, 1", Periodo, Pago, socio);

            var r = Json(Mvc.Run<AhorroController>("POST", "AplicacionAhorroPtmo", new NameValueCollection(), new NameValueCollection {
                { "socio", socio.ToString() }, { "periodo", Periodo }, { "tot_aplicar", "220" }, { "motivo", "abono" },
                { "aplication[0].PRESTAMO", prestamo.ToString() }, { "aplication[0].CANT_CUOTAS", "2" } }, Admin));

            Assert.True((bool)r["status"], (string)r["message"]);
            using (var db = new QuadeVanEntities())
                Assert.Equal(new[] { "N", "S", "S" }, db.PRESTAMO_DETALLE.Where(d => d.PRESTAMO == prestamo).OrderBy(d => d.CANT_CUOTA).Select(d => d.PAGADA).ToArray());
        }

        [Fact]
        public void Application_refuses_no_loans_and_more_than_a_quarter_and_its_preview_reports_a_failure()
        {
            int socio = Socio(DateTime.Today.AddYears(-4), saldo: 1000m);
            int retiro = Prestamo(socio, "S");
            Cuota(retiro, 1, DateTime.Today, "N");
            Cuota(retiro, 2, DateTime.Today.AddDays(14), "N");
            Sql("UPDATE \"PRESTAMO_DETALLE\" SET \"INTERES\" = 12 WHERE \"CANT_CUOTA\" = 1 AND \"PRESTAMO\" = {0}", retiro);   // now stored after the second

            // No aplication entries are posted at all.
            var ninguno = Json(Mvc.Post<AhorroController>("AplicacionAhorroPtmo", new { socio, periodo = Periodo, tot_aplicar = 100m, motivo = "x" }));
            // A balance of 1000 with a loan open allows 25 % = 250, so 251 is refused.
            var mucho = Json(Mvc.Run<AhorroController>("POST", "AplicacionAhorroPtmo", new NameValueCollection(), new NameValueCollection {
                { "socio", socio.ToString() }, { "periodo", Periodo }, { "tot_aplicar", "251" }, { "motivo", "x" },
                { "aplication[0].PRESTAMO", retiro.ToString() }, { "aplication[0].CANT_CUOTAS", "1" } }, Admin));
            var vista = Json(Mvc.Post<AhorroController>("AplicacionInteresDispensado", new { ptmo = retiro, cant_cuotas = 1, socio, periodo = Periodo }));
            // Member 0 makes the preview fail with status false.
            var falla = Json(Mvc.Post<AhorroController>("AplicacionInteresDispensado", new { ptmo = retiro, cant_cuotas = 2, socio = 0, periodo = Periodo }));

            Assert.Equal("Debe seleccionar los préstamos a cancelar/abonar", (string)ninguno["message"]);
            Assert.Equal("Sus ahorros solo pueden cubrir: 250,  sobre el total.", (string)mucho["message"]);
            Assert.Equal(12m, (decimal)vista["monto"]);                   // all the interest of the first instalment, on a withdrawal loan
            Assert.False((bool)falla["status"]);
        }

        [Fact]
        public void Withdrawal_by_cheque_writes_its_receipt_and_debit_within_90_or_25_percent()
        {
            // Both members hold 1000. libre has no loans, so its limit is 90 % = 900. deudor has
            // an open instalment, so its limit is 25 % = 250.
            int libre = Socio(DateTime.Today.AddYears(-4), saldo: 1000m);
            int deudor = Socio(DateTime.Today.AddYears(-4), saldo: 1000m);
            Cuota(Prestamo(deudor, "N"), 1, DateTime.Today, "N");

            var excede = Json(Mvc.Post<AhorroController>("RetiroAhorroChk", new { socio = libre, periodo = Periodo, tot_aplicar = 901m, motivo = "x", cheque = "CH-1" }));
            var deuda = Json(Mvc.Post<AhorroController>("RetiroAhorroChk", new { socio = deudor, periodo = Periodo, tot_aplicar = 251m, motivo = "x", cheque = "CH-2" }));
            var r = Json(Mvc.Post<AhorroController>("RetiroAhorroChk", new { socio = libre, periodo = Periodo, tot_aplicar = 900m, motivo = "viaje", cheque = "CH-3" }));

            Assert.Equal("Sus ahorros solo pueden cubrir: 900,  sobre el total.", (string)excede["message"]);
            Assert.Equal("Sus ahorros solo pueden cubrir: 250,  sobre el total.", (string)deuda["message"]);
            Assert.True((bool)r["status"], (string)r["message"]);
            // The action returns the receipt's ID as cons and its series as proposito, and the
            // receipt and debit are found by these.
            string roc = (string)r["cons"], serie = (string)r["proposito"];
            using (var db = new QuadeVanEntities())
            {
                var caja = db.CAJA.Single(c => c.ID == roc && c.CONSECUTIVO == serie);
                Assert.Equal(new object[] { libre, 9, 900m, "CH-3" }, new object[] { caja.SOCIO, caja.TRANSACCION, caja.DOLAR, caja.NUMERO_DEPOSITO });
                var debito = db.AHORRO_DETALLE.Single(d => d.AHORRO1.SOCIO == libre);
                Assert.Equal(new object[] { "S", 900m, roc, serie, "CH-3" }, new object[] { debito.TRANSACCION, debito.MONTO, debito.ROC, debito.CONSECUTIVO, debito.CHEQUE });
                // 1000 − 900 = 100 remains.
                Assert.Equal(100m, db.AHORRO.Single(a => a.SOCIO == libre).SALDO_ACTUAL);
            }
        }

        // ---- data helpers (plain SQL, values as parameters) ----

        private static int Socio(DateTime ingreso, decimal saldo)
        {
            // The ID is known only after the insert, so NO_EMPLEADO and NOMBRES get only their
            // prefixes here and the ID is appended by the update below.
            int socio = Scalar("INSERT INTO \"PERSONA\" (\"NO_EMPLEADO\", \"NOMBRES\", \"FECHA_INGRESO\", \"CUOTA_AHORRO\", \"SALARIO\", \"TIPO_PAGO\", \"AGENCIA\") " +
                "VALUES ('A-', 'Socio ahorro ', {0}, 20, 1000, {1}, 1) RETURNING \"ID\"", ingreso, Pago);
            Sql("UPDATE \"PERSONA\" SET \"NO_EMPLEADO\" = 'A-' || \"ID\", \"NOMBRES\" = 'Socio ahorro ' || \"ID\" WHERE \"ID\" = {0}", socio);
            // This updates the member's AHORRO row without inserting one, so the balance is set
            // only when that row already exists after the PERSONA insert.
            Sql("UPDATE \"AHORRO\" SET \"SALDO_ACTUAL\" = {1} WHERE \"SOCIO\" = {0}", socio, saldo);
            return socio;
        }

        /// <summary>
        /// The tests pass "S" for a withdrawal loan and "N" for a regular one. MONTO 300 is three
        /// instalments of 100 principal, and TOTAL 330 is 3 × 110.
        /// </summary>
        private static int Prestamo(int socio, string retiro)
        {
            return Scalar("INSERT INTO \"PRESTAMO\" (\"SOCIO\", \"TIPO_PRESTAMO\", \"FECHA_INICIO\", \"FECHA_FIN\", \"FECHA_PAGO\", \"MONTO\", \"PLAZO\", \"MONEDA\", \"REFERENCIA\", " +
                "\"ESTADO\", \"INTERES_PRINCIPAL\", \"TASA_INTERES\", \"TOTAL\", \"TIPO_PAGO\", \"RETIRO\") VALUES ({0}, 1, now(), now(), now(), 300, 3, 1, 1, 6, 0, 1, 330, {1}, {2}) RETURNING \"ID\"",
                socio, Pago, retiro);
        }

        /// <summary>
        /// Each instalment is 110 = 100 principal + 10 interest, with interest applicable and no
        /// remaining principal. pagada is "S" or "N".
        /// </summary>
        private static void Cuota(int prestamo, int n, DateTime fecha, string pagada)
        {
            Sql("INSERT INTO \"PRESTAMO_DETALLE\" (\"PRESTAMO\", \"FECHA\", \"CANT_CUOTA\", \"CUOTA\", \"AMORTIZACION\", \"INTERES\", \"SALDO_PRINCIPAL\", \"PAGADA\", \"APLICA_INTERES\") " +
                "VALUES ({0}, {1}, {2}, 110, 100, 10, 0, {3}, true)", prestamo, fecha, n, pagada);
        }
    }
}
