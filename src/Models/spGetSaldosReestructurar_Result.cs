/*
 * Holds one row of a loan's balances: installment, amortization and interest figures, period
 * bounds as strings, and paid and pending counts.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spGetSaldosReestructurar_Result
    {
        public int PRESTAMO { get; set; }
        public int SOCIO { get; set; }
        public int TIPO_PRESTAMO { get; set; }
        public Nullable<int> CONTADOR { get; set; }
        public Nullable<decimal> CUOTA { get; set; }
        public Nullable<decimal> AMORTIZACION { get; set; }
        public Nullable<decimal> INTERES { get; set; }
        public string PPINICIO { get; set; }
        public string PPFIN { get; set; }
        public Nullable<decimal> MONTO { get; set; }
        /// <summary>
        /// PAGADOS and PENDIENTES are nullable and independent here. Neither is computed from
        /// CONTADOR or from the other, so their sum is not guaranteed to equal any total.
        /// </summary>
        public Nullable<int> PAGADOS { get; set; }
        public Nullable<int> PENDIENTES { get; set; }
        public Nullable<decimal> PRINCIPAL { get; set; }
    }
}
