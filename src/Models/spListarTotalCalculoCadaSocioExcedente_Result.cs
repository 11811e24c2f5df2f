/*
 * Holds one row per member with three required decimal amounts and an optional total.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spListarTotalCalculoCadaSocioExcedente_Result
    {
        public int SOCIO { get; set; }
        public decimal RECIBIR_AHORROS { get; set; }
        public decimal RECIBIR_APORT { get; set; }
        public decimal RECIBIR_INTERES { get; set; }
        /// <summary>
        /// The total is nullable and is not summed from the three amounts here, so it may be null
        /// even when they are set.
        /// </summary>
        public Nullable<decimal> TOTAL_EXCEDENTE_RECIBIR { get; set; }
    }
}
