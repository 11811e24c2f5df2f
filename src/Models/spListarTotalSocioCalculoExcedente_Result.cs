/*
 * Holds one row per member with identity fields and three required decimal amounts, which default
 * to 0 when unset.
 */
namespace QuadeVan.Models
{
    public class spListarTotalSocioCalculoExcedente_Result
    {
        public int SOCIO { get; set; }
        public string NO_EMPLEADO { get; set; }
        public string NOMBRES { get; set; }
        public decimal AHORRO { get; set; }
        public decimal APORTACION { get; set; }
        public decimal INTERES { get; set; }
    }
}
