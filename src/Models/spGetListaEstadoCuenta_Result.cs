/*
 * Holds one row of a period listing, with an updated period label, an optional payment date and an
 * applied marker.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spGetListaEstadoCuenta_Result
    {
        public string PERIODOACTUALIZADO { get; set; }
        public Nullable<System.DateTime> FECHAPAGOACTUALIZADO { get; set; }
        public string TIPO_PAGO { get; set; }
        public int PERIODO { get; set; }
        /// <summary>
        /// PERIODOANT is nullable, so a row can have no earlier period. Code stepping back through
        /// periods must stop on null.
        /// </summary>
        public Nullable<int> PERIODOANT { get; set; }
        public string PERIODODESC { get; set; }
        public string APLICADO { get; set; }
    }
}
