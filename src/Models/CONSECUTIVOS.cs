/*
 * Row keyed by a string CONSECUTIVO with a TIPO, an optional TRANSACCION and ULTIMO_VALOR stored
 * as text.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class CONSECUTIVOS
    {
        public string CONSECUTIVO { get; set; }
        public string TIPO { get; set; }
        public Nullable<int> TRANSACCION { get; set; }
        public string ULTIMO_VALOR { get; set; }
    }
}
