/*
 * Holds one row per member and period text, with optional installment, interest and amortization
 * amounts.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spObtener_Deducciones_PtaEscolar_Result
    {
        /// <summary>
        /// No member here checks that CUOTA equals INTERES plus AMORTIZACION.
        /// </summary>
        public int SOCIO { get; set; }
        public string PERIODOS { get; set; }
        public Nullable<decimal> CUOTA { get; set; }
        public Nullable<decimal> INTERES { get; set; }
        public Nullable<decimal> AMORTIZACION { get; set; }
    }
}
