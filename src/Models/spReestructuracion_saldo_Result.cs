/*
 * Holds one row of a loan balance on a date, with installment, interest, amortization and
 * waived-interest amounts and an installment count.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spReestructuracion_saldo_Result
    {
        public int ID { get; set; }
        public int PRESTAMO { get; set; }
        public System.DateTime FECHA { get; set; }
        public decimal SALDO_PRINCIPAL { get; set; }
        public decimal CUOTA { get; set; }
        /// <summary>
        /// CUOTA and CUOTA_REAL are separate required decimals. Neither is computed from the other
        /// or from INTERES and AMORTIZACION here.
        /// </summary>
        public decimal CUOTA_REAL { get; set; }
        public int CANT_CUOTA { get; set; }
        public decimal INTERES { get; set; }
        public decimal AMORTIZACION { get; set; }
        public decimal INTERES_DISPENSADO { get; set; }
        public int SOCIO { get; set; }
    }
}
