/*
 * Holds a single row of three optional decimal totals. Each may be null, so adding them needs null
 * handling.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spListarTotalCalculoExcedente_Result
    {
        public Nullable<decimal> AHORRO { get; set; }
        public Nullable<decimal> APORTACION { get; set; }
        public Nullable<decimal> INTERES { get; set; }
    }
}
