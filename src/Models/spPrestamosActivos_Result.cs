/*
 * Holds one row of a loan summary: type, optional totals and installment, term, paid and pending
 * counts, and an end period.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spPrestamosActivos_Result
    {
        public int PRESTAMO { get; set; }
        public string TIPO_PRESTAMO { get; set; }
        public Nullable<decimal> TOTAL { get; set; }
        public Nullable<decimal> SALDO_PENDIENTE { get; set; }
        public Nullable<decimal> CUOTA { get; set; }
        public decimal PLAZO { get; set; }
        /// <summary>
        /// The paid and pending counts are required ints, but nothing here checks that their sum
        /// equals PLAZO.
        /// </summary>
        public int CUOTAS_PAGADAS { get; set; }
        public int CUOTAS_PENDIENTES { get; set; }
        /// <summary>
        /// PPFIN is a string while FECHA_FIN is a DateTime, so the end is carried in two forms that
        /// are not kept in step here.
        /// </summary>
        public string PPFIN { get; set; }
        public System.DateTime FECHA_FIN { get; set; }
    }
}
