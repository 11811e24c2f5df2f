/*
 * Checks the annual closing run through CierreController: each test seeds members, exchange rates,
 * savings movements, contribution instalments and loans with raw SQL through Scalar, or
 * pre-existing CIERRE drafts through QuadeVanEntities, then posts Generar (bonus, TIPO "B") or
 * GenerarExcedenteSocio (surplus, TIPO "E") and checks the JSON success or msg. The stored CIERRE
 * header and its CIERRE_DETALLE lines, ordered by LINEA, are then compared against hand-computed
 * figures. Socio must run before Deposito or Aporte, since those insert by selecting the member's
 * AHORRO or APORTACION row. The seeding helpers are internal static so other test classes can
 * reuse them.
 */
using System;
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
    /// The annual closing functions (DIAS_ACTIVOS, spBorrar_Cierre, spListarTotalCalculoExcedente,
    /// spListarTotalSocioCalculoExcedente) reached through CierreController. Each test has its own fiscal year
    /// (1952, 1957, 1959, 1961) and members who joined between 1949 and 1960, far from other tests' data.
    /// </summary>
    public class CierreProcedureTests
    {
        [Fact]
        public void Bono_educativo_shares_the_reserve_by_days_active()
        {
            // 1952 is a leap year. Inserted out of join order: a partial-year member gets the lowest ID.
            int octubre = Socio(new DateTime(1952, 10, 3));
            int antiguo = Socio(new DateTime(1950, 3, 1));
            int julio = Socio(new DateTime(1952, 7, 2));
            int enero = Socio(new DateTime(1952, 1, 1));
            // Left on 30 June, inside the year: expected to get no line.
            Socio(new DateTime(1949, 1, 1), baja: new DateTime(1952, 6, 30));
            // Joined after the fiscal year: no line either, which keeps CANT_SOCIO_ACTV at 4.
            Socio(new DateTime(1953, 1, 5));

            // A surplus of 10,000 yields the 1,200 reserve asserted below, i.e. 12%.
            var r = Json(Mvc.Post<CierreController>("Generar", new { fiscal = 1952, excedente = 10000m, nota = "Bono 1952" }));

            Assert.True((bool)r["success"]);
            using (var db = new QuadeVanEntities())
            {
                var cierre = db.CIERRE.Single(c => c.ANO_FISCAL == 1952 && c.TIPO == "B");
                Assert.Equal("N", cierre.APLICADO);
                Assert.Equal(1200m, cierre.RESERVA_EDUCACION);
                Assert.Equal(4, cierre.CANT_SOCIO_ACTV);
                var lineas = db.CIERRE_DETALLE.Where(d => d.ANO_FISCAL == 1952 && d.TIPO == "B").OrderBy(d => d.LINEA).ToList();
                // Reserve 1,200 / 4 = 300 each, times days/365; the 375.62 not given to the partial-year
                // members goes in halves (187.81) to the two whole-year members.
                Assert.Equal(new[] { antiguo, enero, julio, octubre }, lineas.Select(d => d.SOCIO));
                // July 2 to Dec 31 inclusive is 30+31+30+31+30+31 = 183 days, Oct 3 to Dec 31 is
                // 29+30+31 = 90; a member present from Jan 1 still counts 365 though 1952 has 366
                // days.
                Assert.Equal(new[] { 365, 365, 183, 90 }, lineas.Select(d => d.DIAS_ACTIVO));
                // 183/365 = 50.14% and 90/365 = 24.66%, rounded to two decimals.
                Assert.Equal(new[] { 100m, 100m, 50.14m, 24.66m }, lineas.Select(d => d.PORCENT_BONO));
                // 300 × 183/365 = 150.41 and 300 × 90/365 = 73.97; each whole-year member gets 300
                // + 187.81 = 487.81.
                Assert.Equal(new[] { 487.81m, 487.81m, 150.41m, 73.97m }, lineas.Select(d => d.BONO_PROPORCIONAL));
                // SOBRANTE is 300 minus the proportional bonus: 300 − 150.41 = 149.59, 300 − 73.97
                // = 226.03.
                Assert.Equal(new[] { 0m, 0m, 149.59m, 226.03m }, lineas.Select(d => d.SOBRANTE));
                Assert.Equal(new[] { "S", "S", "N", "N" }, lineas.Select(d => d.COMPLETO));
                Assert.All(lineas, d => Assert.Equal(300m, d.BONO));
                // 2 × 487.81 + 150.41 + 73.97 = 1,200, so no cent of the reserve is lost to
                // rounding.
                Assert.Equal(1200m, lineas.Sum(d => d.BONO_PROPORCIONAL));
            }
        }

        [Fact]
        public void Excedente_is_shared_by_savings_contributions_and_interest_of_the_year()
        {
            Cambio(new DateTime(1957, 3, 15), 36m);
            Cambio(new DateTime(1957, 10, 1), 37m);
            int uno = Socio(new DateTime(1956, 2, 1));
            // Member uno's bases are deposits 300 + 100 = 400, contributions $100 and interest 30;
            // every other row seeded for him falls outside them.
            Deposito(uno, "E", 300m, new DateTime(1957, 1, 2));
            Deposito(uno, "E", 100m, new DateTime(1957, 8, 9));
            Deposito(uno, "S", 50m, new DateTime(1957, 9, 9));           // withdrawal: not a base
            // 23:00 on 31 Dec 1956 is still the prior year and must not count, though it is close
            // to the boundary.
            Deposito(uno, "E", 999m, new DateTime(1956, 12, 31, 23, 0, 0)); // previous year
            Aporte(uno, 1957, 3600m, new DateTime(1957, 3, 15));          // C$3,600 / 36 = $100
            // Paid in 1957 but belonging to the 1956 instalment, so it stays out of APORTACIONES.
            Aporte(uno, 1956, 3600m, new DateTime(1957, 1, 10));          // instalment of 1956
            Cuota(uno, 30m, new DateTime(1957, 5, 10), true);
            Cuota(uno, 20m, new DateTime(1957, 6, 10), false);            // interest waived
            Cuota(uno, 40m, null, true);                                  // unpaid
            int dos = Socio(new DateTime(1956, 6, 1));
            // 18:00 on the last day still counts, so the year's end must include the whole of 31
            // December.
            Deposito(dos, "E", 200m, new DateTime(1957, 12, 31, 18, 0, 0));
            Aporte(dos, 1957, 7400m, new DateTime(1957, 9, 30));          // nearest rate 37 (1 Oct): $200
            Aporte(dos, 1957, 7400m, null);                               // unpaid
            Cuota(dos, 70m, new DateTime(1957, 11, 10), true);
            // Paid in 1958, so only the 70 of 1957 makes dos's interest.
            Cuota(dos, 25m, new DateTime(1958, 1, 5), true);              // following year
            Socio(new DateTime(1956, 1, 1));                              // no base: no line
            // Left during the year: his 500 deposit must not enter the savings total, which is 400
            // + 200 = 600.
            int retirado = Socio(new DateTime(1956, 1, 1), baja: new DateTime(1957, 8, 1));
            Deposito(retirado, "E", 500m, new DateTime(1957, 2, 1));

            var r = Json(Mvc.Post<CierreController>("GenerarExcedenteSocio", new { fiscal = 1957, excedente = 5000m, nota = "Excedente 1957" }));

            Assert.True((bool)r["success"]);
            using (var db = new QuadeVanEntities())
            {
                Assert.Equal(5000m, db.CIERRE.Single(c => c.ANO_FISCAL == 1957 && c.TIPO == "E").UTILIDAD);
                var lineas = db.CIERRE_DETALLE.Where(d => d.ANO_FISCAL == 1957 && d.TIPO == "E").OrderBy(d => d.LINEA).ToList();
                // Totals 600 / 300 / 100 of 1,000 split 5,000 into 3,000 / 1,500 / 500.
                Assert.Equal(new[] { uno, dos }, lineas.Select(d => d.SOCIO));
                Assert.Equal(new[] { 400m, 200m }, lineas.Select(d => d.AHORROS));
                Assert.Equal(new[] { 100m, 200m }, lineas.Select(d => d.APORTACIONES));
                Assert.Equal(new[] { 30m, 70m }, lineas.Select(d => d.INTERES));
                // 400 / 600 = 66.6667% and 200 / 600 = 33.3333%, kept to four decimals.
                Assert.Equal(new[] { 66.6667m, 33.3333m }, lineas.Select(d => d.PORCENT_AHORRO));
                Assert.Equal(new[] { 2000m, 1000m }, lineas.Select(d => d.RECIBIR_AHORROS));
                Assert.Equal(new[] { 500m, 1000m }, lineas.Select(d => d.RECIBIR_APORT));
                Assert.Equal(new[] { 150m, 350m }, lineas.Select(d => d.RECIBIR_INTERES));
            }
        }

        [Fact]
        public void A_second_generation_replaces_the_unapplied_draft_of_that_type_only()
        {
            using (var db = new QuadeVanEntities())
            {
                // Unapplied drafts of both types exist beforehand: E with two lines, B with one.
                db.CIERRE.Add(Cierre(1961, "E", "N", 2));
                db.CIERRE.Add(Cierre(1961, "B", "N", 1));
                db.SaveChanges();
            }
            // The rate of 37 turns the C$3,700 instalment into $100.
            Cambio(new DateTime(1961, 3, 1), 37m);
            int socio = Socio(new DateTime(1960, 1, 1));
            Deposito(socio, "E", 100m, new DateTime(1961, 4, 1));
            Aporte(socio, 1961, 3700m, new DateTime(1961, 3, 1));
            Cuota(socio, 10m, new DateTime(1961, 4, 1), true);

            var r = Json(Mvc.Post<CierreController>("GenerarExcedenteSocio", new { fiscal = 1961, excedente = 800m, nota = "Segunda" }));

            Assert.True((bool)r["success"]);
            using (var db = new QuadeVanEntities())
            {
                Assert.Equal("Segunda", db.CIERRE.Single(c => c.ANO_FISCAL == 1961 && c.TIPO == "E").NOTA);
                var linea = db.CIERRE_DETALLE.Single(d => d.ANO_FISCAL == 1961 && d.TIPO == "E");
                Assert.Equal(socio, linea.SOCIO);
                // As the only member with a base, he receives the whole 800 across the three
                // parts.
                Assert.Equal(800m, linea.RECIBIR_AHORROS + linea.RECIBIR_APORT + linea.RECIBIR_INTERES);
                Assert.Equal("Borrador", db.CIERRE.Single(c => c.ANO_FISCAL == 1961 && c.TIPO == "B").NOTA);
                // The B draft keeps its note and its single line, so generating E left the other
                // type untouched.
                Assert.Equal(1, db.CIERRE_DETALLE.Count(d => d.ANO_FISCAL == 1961 && d.TIPO == "B"));
            }
        }

        [Fact]
        public void An_applied_closing_is_not_generated_again()
        {
            using (var db = new QuadeVanEntities())
            {
                // APLICADO "S" marks this bonus as applied, which should block a new generation
                // for 1959.
                db.CIERRE.Add(Cierre(1959, "B", "S", 1));
                db.SaveChanges();
            }

            var r = Json(Mvc.Post<CierreController>("Generar", new { fiscal = 1959, excedente = 10000m, nota = "Otra vez" }));

            Assert.False((bool)r["success"]);
            Assert.Equal("El bono educativo ya fue generado y aplicado para este año fiscal: 1959", (string)r["msg"]);
            using (var db = new QuadeVanEntities())
            {
                // The refusal must leave the applied header and its line as they were.
                Assert.Equal("Borrador", db.CIERRE.Single(c => c.ANO_FISCAL == 1959 && c.TIPO == "B").NOTA);
                Assert.Equal(1, db.CIERRE_DETALLE.Count(d => d.ANO_FISCAL == 1959 && d.TIPO == "B"));
            }
        }

        private static CIERRE Cierre(int fiscal, string tipo, string aplicado, int lineas)
        {
            // UTILIDAD and NOTA are fixed so tests can tell an untouched draft by its "Borrador"
            // note.
            var cierre = new CIERRE { ANO_FISCAL = fiscal, TIPO = tipo, APLICADO = aplicado, UTILIDAD = 1m, NOTA = "Borrador" };
            // Lines numbered 1 to lineas go in the header's collection and are saved with it when
            // the caller adds it to db.CIERRE and calls SaveChanges.
            for (int i = 1; i <= lineas; i++)
                cierre.CIERRE_DETALLE.Add(new CIERRE_DETALLE { LINEA = i, ANO_FISCAL = fiscal, TIPO = tipo, SOCIO = 999999, BONO = 1m });
            return cierre;
        }

        /// <summary>A member (the trigger in rules.sql opens his AHORRO and APORTACION).</summary>
        internal static int Socio(DateTime ingreso, DateTime? baja = null)
        {
            // RETURNING gives the new member's ID back through Scalar; a null baja is passed as
            // DBNull so FECHA_BAJA is stored as NULL.
            return Scalar("INSERT INTO \"PERSONA\" (\"NOMBRES\", \"FECHA_INGRESO\", \"FECHA_BAJA\", \"CUOTA_AHORRO\", \"SALARIO\", \"TIPO_PAGO\") " +
                          "VALUES ('Socio de cierre', {0}, {1}, 0, 0, 1) RETURNING \"ID\"", ingreso, (object)baja ?? DBNull.Value);
        }

        internal static void Cambio(DateTime fecha, decimal venta)
        {
            // The same rate fills both COMPRA and VENTA; the returned ID is discarded.
            Scalar("INSERT INTO \"TIPO_CAMBIO\" (\"FECHA\", \"COMPRA\", \"VENTA\") VALUES ({0}, {1}, {1}) RETURNING \"ID\"", fecha, venta);
        }

        /// <summary>A savings movement in dollars: "E" deposit, "S" withdrawal.</summary>
        internal static void Deposito(int socio, string transaccion, decimal monto, DateTime fecha)
        {
            // The row is built by selecting the member's AHORRO, so it needs the account created
            // when Socio inserted him; MONEDA 1 is the dollar of the summary.
            Scalar("INSERT INTO \"AHORRO_DETALLE\" (\"AHORRO\", \"TRANSACCION\", \"MONTO\", \"MONEDA\", \"FECHA_TRANSACCION\", \"EXTRAORDINARIO\") " +
                   "SELECT \"ID\", {1}, {2}, 1, {3}, false FROM \"AHORRO\" WHERE \"SOCIO\" = {0} RETURNING \"ID\"", socio, transaccion, monto, fecha);
        }

        /// <summary>A contribution instalment of year anio in córdobas, paid on pago (unpaid when null).</summary>
        internal static void Aporte(int socio, int anio, decimal monto, DateTime? pago)
        {
            // The ID is supplied explicitly as the current maximum plus one, 1 on an empty table;
            // FECHA_TRANSACCION is 1 January of anio, while FECHA_PAGO and PAGADO follow pago.
            Scalar("INSERT INTO \"APORTACION_DETALLE\" (\"ID\", \"APORTACION\", \"CUOTA\", \"MONTO\", \"FECHA_TRANSACCION\", \"ANIO\", \"TIPO_PAGO\", \"PAGADO\", \"FECHA_PAGO\") " +
                   "SELECT (SELECT COALESCE(MAX(\"ID\"), 0) + 1 FROM \"APORTACION_DETALLE\"), \"ID\", 1, {2}, make_date({1}, 1, 1), {1}, 1, {3}, {4} " +
                   "FROM \"APORTACION\" WHERE \"SOCIO\" = {0} RETURNING \"ID\"",
                   socio, anio, monto, pago.HasValue ? "S" : "N", (object)pago ?? DBNull.Value);
        }

        /// <summary>A loan of the member with one instalment of the given interest, paid on pago (unpaid when null).</summary>
        internal static void Cuota(int socio, decimal interes, DateTime? pago, bool aplicaInteres)
        {
            // Every loan gets the same fixed terms; only the member varies, and its ID links the
            // instalment below.
            int prestamo = Scalar("INSERT INTO \"PRESTAMO\" (\"SOCIO\", \"TIPO_PRESTAMO\", \"FECHA_INICIO\", \"FECHA_FIN\", \"FECHA_PAGO\", \"MONTO\", \"PLAZO\", \"MONEDA\", " +
                                  "\"REFERENCIA\", \"ESTADO\", \"INTERES_PRINCIPAL\", \"TASA_INTERES\", \"TOTAL\", \"TIPO_PAGO\") " +
                                  "VALUES ({0}, 1, '1957-01-01', '1958-12-31', '1957-01-15', 1000, 24, 1, 1, 6, 0, 12, 1000, 1) RETURNING \"ID\"", socio);
            // The 100 instalment splits into interest and amortization, e.g. interes 30 gives
            // AMORTIZACION 70; PAGADA is "S" only when a payment date is given.
            Scalar("INSERT INTO \"PRESTAMO_DETALLE\" (\"PRESTAMO\", \"FECHA\", \"CANT_CUOTA\", \"CUOTA\", \"AMORTIZACION\", \"INTERES\", \"SALDO_PRINCIPAL\", \"PAGADA\", \"FECHA_PAGO\", \"APLICA_INTERES\") " +
                   "VALUES ({0}, '1957-06-01', 1, 100, 100 - {1}, {1}, 900, {2}, {3}, {4}) RETURNING \"ID\"",
                   prestamo, interes, pago.HasValue ? "S" : "N", (object)pago ?? DBNull.Value, aplicaInteres);
        }
    }
}
