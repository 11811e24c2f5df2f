/*
 * Holds one row of a payment with member identity, agency, receipt number and a required CORDOBA
 * amount.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spPagosAfiliacion_Result
    {
        /// <summary>
        /// SOCIO is nullable here, unlike most sibling row types, so a row may carry no member id.
        /// </summary>
        public Nullable<int> SOCIO { get; set; }
        public string NO_EMPLEADO { get; set; }
        public string NOMBRES { get; set; }
        public string AGENCIA { get; set; }
        public int RECIBO { get; set; }
        public decimal CORDOBA { get; set; }
    }
}
