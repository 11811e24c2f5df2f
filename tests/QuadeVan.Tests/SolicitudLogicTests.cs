/*
 * Exercises SolicitudLogic's code counter: ProximoCodigo as a pure function, and
 * ActualizarConsecutivo against a CONSECUTIVOS row written and read with the Db helpers.
 */
using QuadeVan.Models.LogicaNegocio;
using Xunit;
using static QuadeVan.Tests.Db;

namespace QuadeVan.Tests
{
    public class SolicitudLogicTests
    {
        /// <summary>
        /// Each position carries into the one to its left: "A09" becomes "A10", and "AZ" becomes
        /// "BA" because Z wraps to A. "99" grows to "100" when the length allows it, but stays "99"
        /// at length 2. A null code starts at "1".
        /// </summary>
        [Theory]
        [InlineData("A09", 5, "A10")]
        [InlineData("AZ", 5, "BA")]
        [InlineData("99", 5, "100")]
        [InlineData("99", 2, "99")]
        [InlineData(null, 5, "1")]
        public void ProximoCodigo_carries_each_position_within_the_length(string codigo, int longitud, string siguiente)
        {
            Assert.Equal(siguiente, SolicitudLogic.ProximoCodigo(codigo, longitud));
        }

        [Fact]
        public void A_receipt_sequence_at_all_nines_goes_on_with_one_more_digit()
        {
            // The upsert resets the row to '999' on every run, so a second run starts from the
            // same state.
            Sql("INSERT INTO \"CONSECUTIVOS\" (\"CONSECUTIVO\", \"TIPO\", \"ULTIMO_VALOR\") VALUES ('PRUEBA_NUEVES', 'PRUEBA', '999') ON CONFLICT (\"CONSECUTIVO\") DO UPDATE SET \"ULTIMO_VALOR\" = '999'");

            SolicitudLogic.ActualizarConsecutivo("999", "PRUEBA", 0, "PRUEBA_NUEVES");

            // The row must now hold '1000', one digit longer than before.
            Assert.Equal(1, Scalar("SELECT count(*)::int FROM \"CONSECUTIVOS\" WHERE \"CONSECUTIVO\" = 'PRUEBA_NUEVES' AND \"ULTIMO_VALOR\" = '1000'"));
        }
    }
}
