/*
 * Has the same shape as spObtener_Deducciones_PtaEscolar_Result but is a distinct type.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spObtener_Deducciones_PtaEscolar_Result1
    {
        /// <summary>
        /// Its three amounts are nullable and independent, so any total built from them must handle
        /// null.
        /// </summary>
        public int SOCIO { get; set; }
        public string PERIODOS { get; set; }
        public Nullable<decimal> CUOTA { get; set; }
        public Nullable<decimal> INTERES { get; set; }
        public Nullable<decimal> AMORTIZACION { get; set; }
    }
}
