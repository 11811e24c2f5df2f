/*
 * Header row keyed by a string ASIENTO, holding a date, text fields and four nullable totals:
 * debit and credit, each in LOC and DOL columns.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class ASIENTO_DE_DIARIO
    {
        public string ASIENTO { get; set; }
        public string PAQUETE { get; set; }
        public string TIPO_ASIENTO { get; set; }
        public System.DateTime FECHA { get; set; }
        public string CONTABILIDAD { get; set; }
        public string ORIGEN { get; set; }
        /// <summary>
        /// Adding these with + gives null if any one of them is null, so coalesce each to 0 first.
        /// </summary>
        public Nullable<decimal> TOTAL_DEBITO_LOC { get; set; }
        public Nullable<decimal> TOTAL_CREDITO_LOC { get; set; }
        public Nullable<decimal> TOTAL_DEBITO_DOL { get; set; }
        public Nullable<decimal> TOTAL_CREDITO_DOL { get; set; }
        public string NOTAS { get; set; }
    }
}
