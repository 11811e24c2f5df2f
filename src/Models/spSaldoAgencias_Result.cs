/*
 * Holds one row with an optional date, a member id, two name strings, a description and an
 * optional principal balance.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spSaldoAgencias_Result
    {
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public int SOCIO { get; set; }
        public string NOMBRES { get; set; }
        public string NOMBRE { get; set; }
        public string DESCRIPCION { get; set; }
        /// <summary>
        /// SALDO_PRINCIPAL is nullable, so summing over rows must treat null as missing rather than
        /// as 0.
        /// </summary>
        public Nullable<decimal> SALDO_PRINCIPAL { get; set; }
    }
}
