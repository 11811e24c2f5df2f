/*
 * Line under a string ASIENTO, numbered by an int CONSECUTIVO, with CUENTA_CONTABLE, CENTRO_COSTO,
 * FUENTE, REFERENCIA and four nullable debit and credit amounts in LOCAL and DOLAR columns.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class DIARIO
    {
        public string ASIENTO { get; set; }
        public int CONSECUTIVO { get; set; }
        public string CUENTA_CONTABLE { get; set; }
        public string CENTRO_COSTO { get; set; }
        public string FUENTE { get; set; }
        public string REFERENCIA { get; set; }
        public Nullable<decimal> DEBITO_LOCAL { get; set; }
        public Nullable<decimal> CREDITO_LOCAL { get; set; }
        public Nullable<decimal> DEBITO_DOLAR { get; set; }
        public Nullable<decimal> CREDITO_DOLAR { get; set; }
    }
}
