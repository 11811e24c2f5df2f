/*
 * Log row with APLICACION and NOTA text, optionally linked through ID_NOTA to a NOTAS row; a null
 * ID_NOTA means no link.
 */
namespace QuadeVan.Models
{
    using System;
    
    public partial class LOG_NOTAS
    {
        public int LOG_ID { get; set; }
        public string APLICACION { get; set; }
        public string NOTA { get; set; }
        public Nullable<int> ID_NOTA { get; set; }
    
        public virtual NOTAS NOTAS { get; set; }
    }
}
