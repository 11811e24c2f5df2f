/*
 * Holds one row linking a loan id to a single installment amount, period and optional payment
 * type.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spGetCuotaPrestamo_Result
    {
        public int PRESTAMO { get; set; }
        /// <summary>
        /// CUOTDA_ID is the installment row's id, kept under that exact name.
        /// </summary>
        public int CUOTDA_ID { get; set; }
        public decimal CUOTA { get; set; }
        public string PERIODO { get; set; }
        public Nullable<int> TIPO_PAGO { get; set; }
    }
}
