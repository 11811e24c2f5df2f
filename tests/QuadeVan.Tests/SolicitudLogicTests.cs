using QuadeVan.Models.LogicaNegocio;
using Xunit;

namespace QuadeVan.Tests
{
    public class SolicitudLogicTests
    {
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
    }
}
