/*
 * Holds one row of a member's balance with an optional row number, agency, two optional currency
 * balances, a cut-off date and an optional rate.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spSaldosAhorros_Result
    {
        /// <summary>
        /// NUMERO is a nullable long rather than an int. Code reading it into an int must check
        /// both for null and for range.
        /// </summary>
        public Nullable<long> NUMERO { get; set; }
        public string NO_EMPLEADO { get; set; }
        public int SOCIO { get; set; }
        public string NOMBRES { get; set; }
        public string AGENCIA { get; set; }
        /// <summary>
        /// The two balances and TC are independent nullable decimals. Nothing here converts one
        /// balance into the other using TC.
        /// </summary>
        public Nullable<decimal> SALDO_CORDOBA { get; set; }
        public Nullable<decimal> SALDO_DOLAR { get; set; }
        public Nullable<System.DateTime> FECHA_CORTE { get; set; }
        public Nullable<decimal> TC { get; set; }
    }
}
