/*
 * Seeds payroll data with raw SQL through the Db helpers, posts to the Generar and Aplicar actions
 * of PlanillaController through Mvc.Post, reads the JSON reply and then checks the written rows
 * through QuadeVanEntities. Every test first builds its own rows with the private helpers at the
 * end: Periodo creates the pay type, the period and its exchange rate, Socio the member, and the
 * others the contributions, loans, instalments and aid that the payroll has to pick up. Aplicar
 * works on the draft that Generar wrote, so the Aplicar test runs Generar first. The actions take
 * a period as mm/yyyy, and it is stored as mmyyyy, so "03/2063" becomes "032063".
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
    /// The payroll functions (db/functions/planilla.sql) reached through Planilla/Generar and Planilla/Aplicar.
    /// Each test works on a pay type of its own (71..76) and on periods of 2063: Generar refuses while any
    /// other period of the same pay type has an unapplied payroll, so a shared pay type would let the
    /// tests of other classes (run in parallel on the same database) get in the way.
    /// Rate 36.50 on each period's last day: C$ 365 = US$ 10, C$ 73 = US$ 2.
    /// APORTACION_DETALLE and AYUDA_VOLUNTARIA(_DET) have no generated key; other classes take MAX(ID) + 1,
    /// which never comes down to the negative IDs used here.
    /// </summary>
    public class PlanillaProcedureTests
    {
        /// <summary>
        /// Fixed expectations for member a: contributions, funeral and voluntary aid are divided by
        /// the rate of 36.50, while the savings quota and instalments are carried as seeded.
        /// </summary>
        [Fact]
        public void Generar_writes_one_line_per_active_member_with_what_is_due_in_the_period()
        {
            // Period 4 is opened only so that the rows dated in it exist and can be shown to stay
            // out of the period 3 payroll.
            Periodo(71, 3, "A");
            Periodo(71, 4, "A");
            // Two active members, with savings quotas of 25 and 10; b ends up with nothing due
            // except its quota.
            int a = Socio(71, 25m), b = Socio(71, 10m);
            // The member has a FECHA_BAJA in 2062, before the period, so no payroll line is
            // written for c.
            int c = Socio(71, 40m, baja: true);
            // The only unpaid contribution in 032063, so C$ 365 / 36.50 gives APORTACION 10.
            Aportacion(-630101, a, "032063", 365m, "N");
            Aportacion(-630102, a, "032063", 365m, "S");   // already paid
            Aportacion(-630103, a, "042063", 365m, "N");   // next period
            // Loan type 1 feeds the REGULAR columns, type 2 the ESCOLAR columns and type 3 the
            // CAJA columns.
            int regular = Prestamo(a, 71, 1);
            // Instalment of 60 with interest 10, so the helper stores principal 50:
            // PRINCIPAL_REGULAR 50, INTERES_REGULAR 10, TOTAL_REGULAR 60.
            Cuota(regular, 1, Desde(3), 60m, 10m, "N");
            Cuota(regular, 2, Desde(4), 60m, 9m, "N");     // next period
            Cuota(Prestamo(a, 71, 1, estado: 7), 1, Desde(3), 99m, 9m, "N");   // restructured loan
            // School loan: 30 with interest 5 gives principal 25, interest 5, total 30.
            Cuota(Prestamo(a, 71, 2), 1, Desde(3), 30m, 5m, "N");
            // The CAJA figures add two loans: principal 10 + 7 = 17, interest 2 + 1 = 3, total 12
            // + 8 = 20; the paid 50 is left out.
            int rapida = Prestamo(a, 71, 3);
            Cuota(rapida, 1, Desde(3), 12m, 2m, "N");
            Cuota(rapida, 2, Desde(3).AddDays(1), 50m, 1m, "S");   // paid early
            Cuota(Prestamo(a, 71, 3), 1, Desde(3).AddDays(2), 8m, 1m, "N");
            // a pays both funeral quotas, for b and for the dismissed c: C$ 146 / 36.50 = US$ 4.
            // Being dismissed does not drop c as the occurrence.
            Funeral("032063", 1, b, a, 71, 73m, "N");
            Funeral("032063", 1, c, a, 71, 73m, "N");
            // This quota is paid and charged to b; b's totals come to zero, so paid quotas are not
            // picked up.
            Funeral("032063", 2, c, b, 71, 73m, "S");
            // C$ 36.50 / 36.50 gives AYUDA_VOLUNTARIA 1.
            Voluntaria(-630101, a, "032063", 36.5m);

            var r = Json(Mvc.Post<PlanillaController>("Generar", new { periodo = "03/2063", pago = 71 }));

            // The reply's message is passed as the assertion text so that a refusal shows why.
            Assert.True((bool)r["status"], (string)r["message"]);
            using (var db = new QuadeVanEntities())
            {
                // Generar leaves the payroll header unapplied ("N"), which Aplicar later needs.
                Assert.Equal("N", db.PLANILLA.Single(p => p.PERIODO == "032063" && p.TIPO_PAGO == 71).APLICADO);
                var lineas = db.PLANILLA_DETALLE.Where(d => d.TIPO_PAGO == 71).ToList();
                // Only a and b get lines; c is missing even though it has funeral rows.
                Assert.Equal(new[] { a, b }, lineas.Select(l => l.SOCIO).OrderBy(s => s));
                Assert.All(lineas, l => Assert.Equal("032063", l.PERIODO));
                var la = lineas.Single(l => l.SOCIO == a);
                // The last value is the rate itself, the VENTA of 36.50 stored on the period's
                // last day.
                Assert.Equal(new[] { 25m, 10m, 50m, 10m, 60m, 25m, 5m, 30m, 17m, 3m, 20m, 4m, 1m, 36.5m },
                    new[] { la.CUOTA_AHORRO, la.APORTACION, la.PRINCIPAL_REGULAR, la.INTERES_REGULAR, la.TOTAL_REGULAR,
                            la.PRINCIPAL_ESCOLAR, la.INTERES_ESCOLAR, la.TOTAL_ESCOLAR, la.PRINCIPAL_CAJA, la.INTERES_CAJA,
                            la.TOTAL_CAJA, la.AYUDA_FUNERAL, la.AYUDA_VOLUNTARIA, la.TIPO_CAMBIO });
                var lb = lineas.Single(l => l.SOCIO == b);
                Assert.Equal(10m, lb.CUOTA_AHORRO);
                // Sums every deduction other than the savings quota, so one zero checks that b
                // gets none of them.
                Assert.Equal(0m, lb.APORTACION + lb.TOTAL_REGULAR + lb.TOTAL_ESCOLAR + lb.TOTAL_CAJA + lb.AYUDA_FUNERAL + lb.AYUDA_VOLUNTARIA);
            }
        }

        /// <summary>
        /// The first Generar sees only member a and nothing owed; the second runs after a new
        /// member and a contribution are added.
        /// </summary>
        [Fact]
        public void Generar_again_replaces_the_unapplied_draft_with_current_figures()
        {
            Periodo(72, 4, "A");
            int a = Socio(72, 25m);
            // Writes an unapplied draft for 04/2063 that holds a single line.
            Assert.True((bool)Json(Mvc.Post<PlanillaController>("Generar", new { periodo = "04/2063", pago = 72 }))["status"]);
            int b = Socio(72, 15m);
            // Added after the draft, so it can appear only if the draft is rebuilt.
            Aportacion(-630201, a, "042063", 365m, "N");

            var r = Json(Mvc.Post<PlanillaController>("Generar", new { periodo = "04/2063", pago = 72 }));

            Assert.True((bool)r["status"], (string)r["message"]);
            using (var db = new QuadeVanEntities())
            {
                // Still one header for pay type 72, so the second run replaces the draft instead
                // of adding a second one.
                Assert.Equal(1, db.PLANILLA.Count(p => p.TIPO_PAGO == 72));
                var lineas = db.PLANILLA_DETALLE.Where(d => d.TIPO_PAGO == 72).OrderBy(d => d.SOCIO).ToList();
                Assert.Equal(new[] { a, b }, lineas.Select(l => l.SOCIO));
                // Member a now shows C$ 365 / 36.50 = 10, a figure that was absent when the first
                // draft was written.
                Assert.Equal(10m, lineas[0].APORTACION);
            }
        }

        [Fact]
        public void Generar_refuses_a_closed_period()
        {
            // State "C" marks the period closed.
            Periodo(73, 5, "C");
            Socio(73, 25m);

            var r = Json(Mvc.Post<PlanillaController>("Generar", new { periodo = "05/2063", pago = 73 }));

            Assert.False((bool)r["status"]);
            // The refusal text is compared exactly.
            Assert.Equal("El periodo se encuentra cerrado", (string)r["message"]);
            // No header is written for a refused period.
            using (var db = new QuadeVanEntities())
                Assert.Equal(0, db.PLANILLA.Count(p => p.TIPO_PAGO == 73));
        }

        /// <summary>
        /// Generar takes the rate of the last day of the period of its own pay type, not of another pay type's
        /// period with the same ID (Aplicar reads the same period).
        /// </summary>
        [Fact]
        public void Generar_takes_the_rate_of_the_period_of_its_own_pay_type()
        {
            // Pay type 76 gets period 082063 with rate 36.50 on its last day, Desde(8) + 13 days.
            Periodo(76, 8, "A");
            // A second pay type with the same period ID, used only to offer a competing rate.
            Sql("INSERT INTO \"TIPO_PAGO\" (\"ID\", \"DESCRIPCION\", \"DIAS\") VALUES (75, 'Prueba planilla 75', 15) ON CONFLICT DO NOTHING");
            // Period 082063 of pay type 75 ends one day earlier, on Desde(8) + 12, and that day
            // gets rate 30.00.
            Sql("INSERT INTO \"PERIODO\" (\"ID\", \"TIPO_PAGO\", \"NUMERO\", \"YEAR\", \"FECHA_DESDE\", \"FECHA_HASTA\", \"FECHA_PAGO\", \"ESTADO\") " +
                "VALUES ('082063', 75, '08', '2063', {0}, {1}, {1}, 'A')", Desde(8), Desde(8).AddDays(12));
            // A plain insert: no other helper writes a rate for Desde(8) + 12, so the date is
            // free.
            Sql("INSERT INTO \"TIPO_CAMBIO\" (\"FECHA\", \"COMPRA\", \"VENTA\") VALUES ({0}, 29.90, 30.00)", Desde(8).AddDays(12));
            Socio(76, 10m);

            Assert.True((bool)Json(Mvc.Post<PlanillaController>("Generar", new { periodo = "08/2063", pago = 76 }))["status"]);

            // 36.5 rather than 30.00 shows that the period was looked up by ID and pay type
            // together.
            using (var db = new QuadeVanEntities())
                Assert.Equal(36.5m, db.PLANILLA_DETALLE.Single(d => d.TIPO_PAGO == 76).TIPO_CAMBIO);
        }

        /// <summary>
        /// Aplicar posts what spAplicacionPlanilla hands it: one numbered receipt per posting, with its receipt line,
        /// the savings deposit, and the period's contribution, instalments and funeral quota marked paid and linked
        /// to their receipt (the cash desk finds them by it when the receipt is annulled); the next period's
        /// instalment stays unpaid and the payroll is flagged applied.
        /// </summary>
        [Fact]
        public void Aplicar_posts_and_marks_paid_what_the_payroll_deducted()
        {
            // Period 7 exists only to hold the instalment that must stay unpaid.
            Periodo(74, 6, "A");
            Periodo(74, 7, "A");
            // b has a savings quota of 0 and serves only as the funeral occurrence that a pays
            // for.
            int a = Socio(74, 25m), b = Socio(74, 0m);
            Aportacion(-630401, a, "062063", 365m, "N");
            int regular = Prestamo(a, 74, 1);
            // Instalment number 4 in period 6, whose receipt line is checked at the end.
            int enPeriodo = Cuota(regular, 4, Desde(6), 60m, 10m, "N");
            int siguiente = Cuota(regular, 5, Desde(7), 60m, 9m, "N");
            int cuotaEscolar = Cuota(Prestamo(a, 74, 2), 1, Desde(6), 30m, 5m, "N");
            int cuotaRapida = Cuota(Prestamo(a, 74, 3), 1, Desde(6), 12m, 2m, "N");
            Funeral("062063", 1, b, a, 74, 73m, "N");
            // Aplicar posts the payroll that Generar wrote, so Generar must succeed first.
            Assert.True((bool)Json(Mvc.Post<PlanillaController>("Generar", new { periodo = "06/2063", pago = 74 }))["status"]);

            var r = Json(Mvc.Post<PlanillaController>("Aplicar", new { periodo = "06/2063", pago = 74 }));

            Assert.True((bool)r["status"], (string)r["message"]);
            using (var db = new QuadeVanEntities())
            {
                Assert.Equal("S", db.PLANILLA.Single(p => p.TIPO_PAGO == 74).APLICADO);
                // Six distinct receipts for a, matching the six items seeded for it: savings
                // quota, contribution, three instalments and one funeral quota.
                Assert.Equal(6, db.CAJA.Where(c => c.SOCIO == a).Select(c => c.ID + c.CONSECUTIVO).Distinct().Count());
                // The savings account is the one the member rule opened, so Single finds exactly
                // one.
                int ahorro = db.AHORRO.Single(h => h.SOCIO == a).ID;
                Assert.Equal(25m, db.AHORRO_DETALLE.Single(d => d.AHORRO == ahorro).MONTO);
                // The balance equals the single deposit of 25 posted by Aplicar.
                Assert.Equal(25m, db.AHORRO.Find(ahorro).SALDO_ACTUAL);
                Assert.Equal("S", db.APORTACION_DETALLE.Find(-630401).PAGADO);
                // Checked in order: the three instalments of period 6 are paid, and the period 7
                // instalment is not.
                Assert.Equal(new[] { "S", "S", "S", "N" },
                    new[] { enPeriodo, cuotaEscolar, cuotaRapida, siguiente }.Select(id => db.PRESTAMO_DETALLE.Find(id).PAGADA));
                Assert.Equal("S", db.AYUDA_FUNERAL_DET.Single(f => f.PERIODO == "062063" && f.TIPO_PAGO == 74).PAGADO);

                // The instalment carries its receipt in ROC and CONSECUTIVO, and these locate its
                // line in CAJA_DETALLE.
                var cuota = db.PRESTAMO_DETALLE.Find(enPeriodo);
                var linea = db.CAJA_DETALLE.Single(d => d.ID_CAJA == cuota.ROC && d.CONSECUTIVO == cuota.CONSECUTIVO);
                // The receipt line names the loan and instalment number 4, and the line and the
                // instalment carry the same transaction code, 6.
                Assert.Equal(new object[] { regular, 4, 6, 6 }, new object[] { linea.PRESTAMO, linea.CUOTA, linea.TRANSACCION_CAJA, cuota.TRANSACCION_CAJA });
                string roc = db.APORTACION_DETALLE.Find(-630401).ROC;
                // The contribution's line is found by its receipt, transaction code 10, a non-null
                // APORTACION and the period.
                var aporte = db.CAJA_DETALLE.Single(d => d.ID_CAJA == roc && d.TRANSACCION_CAJA == 10 && d.APORTACION != null && d.PERIODO == "062063");
                // The line points at the member's APORTACION account and at instalment 1, the
                // CUOTA the helper always writes.
                Assert.Equal(new int?[] { db.APORTACION.Single(x => x.SOCIO == a).ID, 1 }, new int?[] { aporte.APORTACION, aporte.CUOTA });
                var funeral = db.AYUDA_FUNERAL_DET.Single(f => f.PERIODO == "062063" && f.TIPO_PAGO == 74);
                // The funeral receipt for a is posted at C$ 73, the seeded amount before any
                // conversion.
                Assert.Equal(73m, db.CAJA.Single(c => c.ID == funeral.ROC && c.CONSECUTIVO == funeral.CONSECUTIVO && c.SOCIO == a).CORDOBA);
            }
        }

        // ---- data of the tests --------------------------------------------------------------------

        /// <summary>First day of catorcenal period n of 2063 (period 1 starts on 1 January).</summary>
        private static DateTime Desde(int n)
        {
            // Period n starts 14 * (n - 1) days after 1 January; for example n = 3 gives 29
            // January 2063, and the period runs to 11 February.
            return new DateTime(2063, 1, 1).AddDays(14 * (n - 1));
        }

        /// <summary>Period n/2063 of pay type pago (created with the pay type if missing), and the rate of its last day.</summary>
        private static void Periodo(int pago, int n, string estado)
        {
            // ON CONFLICT DO NOTHING lets every call for the same pay type run, since only the
            // first inserts the row.
            Sql("INSERT INTO \"TIPO_PAGO\" (\"ID\", \"DESCRIPCION\", \"DIAS\") VALUES ({0}, {1}, 14) ON CONFLICT DO NOTHING",
                pago, "Prueba planilla " + pago);
            // ID and NUMERO use two digits, so n = 3 gives ID "032063"; FECHA_HASTA and FECHA_PAGO
            // are both the 14th day, Desde(n) + 13.
            Sql("INSERT INTO \"PERIODO\" (\"ID\", \"TIPO_PAGO\", \"NUMERO\", \"YEAR\", \"FECHA_DESDE\", \"FECHA_HASTA\", \"FECHA_PAGO\", \"ESTADO\") " +
                "VALUES ({0}, {1}, {2}, '2063', {3}, {4}, {4}, {5})",
                n.ToString("00") + "2063", pago, n.ToString("00"), Desde(n), Desde(n).AddDays(13), estado);
            // Different pay types share the same period dates, so period 4 of types 71 and 72 end
            // on the same day; the rate is written only if that date has none yet.
            Sql("INSERT INTO \"TIPO_CAMBIO\" (\"FECHA\", \"COMPRA\", \"VENTA\") SELECT {0}, 36.40, 36.50 " +
                "WHERE NOT EXISTS (SELECT 1 FROM \"TIPO_CAMBIO\" WHERE \"FECHA\" = {0})", Desde(n).AddDays(13));
        }

        /// <summary>A member (the rule in db/rules.sql opens the AHORRO and APORTACION).</summary>
        private static int Socio(int pago, decimal cuotaAhorro, bool baja = false)
        {
            // FECHA_BAJA is 2062-01-01 for a dismissed member, otherwise NULL; AYUDA_FUNERAL 'S'
            // and the pay type are set on each member, and the generated ID is returned.
            return Scalar("INSERT INTO \"PERSONA\" (\"NOMBRES\", \"FECHA_INGRESO\", \"FECHA_BAJA\", \"CUOTA_AHORRO\", \"SALARIO\", \"TIPO_PAGO\", \"AYUDA_FUNERAL\") " +
                "VALUES ('Socio de planilla', '2060-01-01', {0}, {1}, 900, {2}, 'S') RETURNING \"ID\"",
                baja ? (object)new DateTime(2062, 1, 1) : DBNull.Value, cuotaAhorro, pago);
        }

        private static void Aportacion(int id, int socio, string periodo, decimal monto, string pagado)
        {
            // The key comes from the member's APORTACION row and TIPO_PAGO from its PERSONA, so if
            // the member has no APORTACION row nothing is inserted.
            Sql("INSERT INTO \"APORTACION_DETALLE\" (\"ID\", \"APORTACION\", \"CUOTA\", \"MONTO\", \"FECHA_TRANSACCION\", \"ANIO\", \"PERIODO\", \"TIPO_PAGO\", \"PAGADO\") " +
                "SELECT {0}, a.\"ID\", 1, {1}, '2063-01-01', 2063, {2}, p.\"TIPO_PAGO\", {3} " +
                "FROM \"APORTACION\" a JOIN \"PERSONA\" p ON p.\"ID\" = a.\"SOCIO\" WHERE a.\"SOCIO\" = {4}",
                id, monto, periodo, pagado, socio);
        }

        private static int Prestamo(int socio, int pago, int tipo, int estado = 6)
        {
            // Loan figures are fixed (1000 over 12, total 1100); only the member, the loan type,
            // the state (6 unless given) and the pay type vary.
            return Scalar("INSERT INTO \"PRESTAMO\" (\"SOCIO\", \"TIPO_PRESTAMO\", \"FECHA_INICIO\", \"FECHA_FIN\", \"FECHA_PAGO\", \"MONTO\", \"PLAZO\", " +
                "\"MONEDA\", \"REFERENCIA\", \"ESTADO\", \"INTERES_PRINCIPAL\", \"TASA_INTERES\", \"TOTAL\", \"TIPO_PAGO\") " +
                "VALUES ({0}, {1}, '2063-01-01', '2063-12-31', '2063-01-01', 1000, 12, 1, 1, {2}, 100, 1, 1100, {3}) RETURNING \"ID\"",
                socio, tipo, estado, pago);
        }

        /// <summary>An instalment: cuota = principal + interest.</summary>
        private static int Cuota(int prestamo, int numero, DateTime fecha, decimal cuota, decimal interes, string pagada)
        {
            // FECHA is fecha + 10 days, so Desde(n), Desde(n) + 1 and Desde(n) + 2 all fall on
            // days 11 to 13 of period n; AMORTIZACION is cuota - interes, for example 60 - 10 =
            // 50.
            return Scalar("INSERT INTO \"PRESTAMO_DETALLE\" (\"PRESTAMO\", \"FECHA\", \"CANT_CUOTA\", \"CUOTA\", \"AMORTIZACION\", \"INTERES\", \"SALDO_PRINCIPAL\", \"PAGADA\", \"APLICA_INTERES\") " +
                "VALUES ({0}, {1}, {2}, {3}, {4}, {5}, 500, {6}, true) RETURNING \"ID\"",
                prestamo, fecha.AddDays(10), numero, cuota, cuota - interes, interes, pagada);
        }

        private static void Funeral(string periodo, int linea, int ocurrencia, int socio, int pago, decimal monto, string pagado)
        {
            // The same pay type is written as both TIPO_PAGO and TIPO_PAGO_SOCIO.
            Sql("INSERT INTO \"AYUDA_FUNERAL_DET\" (\"PERIODO\", \"LINEA\", \"SOCIO_OCURRENCIA\", \"SOCIO\", \"TIPO_PAGO\", \"TIPO_PAGO_SOCIO\", \"MONTO\", \"PAGADO\") " +
                "VALUES ({0}, {1}, {2}, {3}, {4}, {4}, {5}, {6})", periodo, linea, ocurrencia, socio, pago, monto, pagado);
        }

        private static void Voluntaria(int id, int socio, string periodo, decimal monto)
        {
            // Header and detail share the given ID, and the detail is left unpaid so the payroll
            // picks it up.
            Sql("INSERT INTO \"AYUDA_VOLUNTARIA\" (\"ID\", \"SOCIO\", \"MONTO\") VALUES ({0}, {1}, {2})", id, socio, monto);
            Sql("INSERT INTO \"AYUDA_VOLUNTARIA_DET\" (\"ID\", \"AYUDA_VOLUNTARIA\", \"PERIODO\", \"SOCIO\", \"MONTO\", \"PAGADO\") " +
                "VALUES ({0}, {0}, {1}, {2}, {3}, 'N')", id, periodo, socio, monto);
        }

        private static string Money(decimal? value)
        {
            return value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }

    }
}
