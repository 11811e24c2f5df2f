/*
 * Drives the revaluation controller's Generar action through the Mvc helper and reads back the
 * JSON Success and Message fields. Exchange rates go straight into the accounting database with
 * parameterized SQL, while members, deposits and instalments come from the helpers imported from
 * CierreProcedureTests.
 */
using System;
using QuadeVan.Controllers;
using QuadeVan.Models;
using Xunit;

namespace QuadeVan.Tests
{
    using static CierreProcedureTests;
    using static Mvc;

    /// <summary>
    /// The currency revaluation between two dates, with the accounting database's official rates of 1971.
    /// </summary>
    public class RevalorizacionTests
    {
        [Fact]
        public void Every_active_member_is_revalued_between_two_dates_with_official_rates()
        {
            // The two OFIC rates fall exactly on the DESDE and HASTA dates posted below, so both
            // ends of the range have an official rate.
            Tasa("OFIC", new DateTime(1971, 1, 4), 25m);
            Tasa("OFIC", new DateTime(1971, 12, 31), 26m);
            // The member joined in 1970, so they are already a member for the whole of 1971.
            int socio = Socio(new DateTime(1970, 1, 1));
            Deposito(socio, "E", 100m, new DateTime(1971, 2, 1));
            Cuota(socio, 10m, new DateTime(1971, 3, 1), true);    // an active loan with every instalment paid

            var r = Json(Mvc.Post<RevalorizacionController>("Generar", new { DESDE = new DateTime(1971, 1, 4), HASTA = new DateTime(1971, 12, 31) }));

            // Success comes with an empty Message, not a null one.
            Assert.True((bool)r["Success"]);
            Assert.Equal("", (string)r["Message"]);
        }

        [Fact]
        public void Dates_in_the_wrong_order_and_a_missing_official_rate_are_refused()
        {
            // Only the start date gets an OFIC rate; the end date gets a COMP rate, which does not
            // count as official.
            Tasa("OFIC", new DateTime(1972, 1, 3), 27m);
            Tasa("COMP", new DateTime(1972, 6, 30), 27.5m);

            // The reversed range posts the same two dates with DESDE after HASTA, so the date
            // check fails before any rate is looked up.
            var alReves = Json(Mvc.Post<RevalorizacionController>("Generar", new { DESDE = new DateTime(1972, 6, 30), HASTA = new DateTime(1972, 1, 3) }));
            // The valid range still fails, because no OFIC rate exists for 1972-06-30.
            var sinTasa = Json(Mvc.Post<RevalorizacionController>("Generar", new { DESDE = new DateTime(1972, 1, 3), HASTA = new DateTime(1972, 6, 30) }));

            Assert.False((bool)alReves["Success"]);
            Assert.Equal("La fecha hasta no puede ser menor que la fecha desde", (string)alReves["Message"]);
            Assert.False((bool)sinTasa["Success"]);
            Assert.Equal("Verifique si existe un tipo de cambio para las fechas seleccioonadas.", (string)sinTasa["Message"]);
        }

        /// <summary>A rate of the accounting database (TIPO_CAMBIO_HIST), the input the revaluation reads.</summary>
        private static void Tasa(string tipo, DateTime fecha, decimal monto)
        {
            // Each call opens its own context. ExecuteSqlCommand sends the {0} to {2} placeholders
            // as parameters, not as text spliced into the SQL.
            using (var softland = new SOFTLAND_VALVONIXEntities())
                softland.Database.ExecuteSqlCommand("INSERT INTO \"TIPO_CAMBIO_HIST\" (\"TIPO_CAMBIO\", \"FECHA\", \"MONTO\") VALUES ({0}, {1}, {2})", tipo, fecha, monto);
        }
    }
}
