/*
 * Row with NOTA, APLICACION, an ACTIVA string flag and audit fields. The constructor creates an
 * empty LOG_NOTAS set, so a new object starts with a non-null collection that is ready for Add.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class NOTAS
    {
        public NOTAS()
        {
            this.LOG_NOTAS = new HashSet<LOG_NOTAS>();
        }
    
        public int ID { get; set; }
        public string NOTA { get; set; }
        public string APLICACION { get; set; }
        public string ACTIVA { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        public virtual ICollection<LOG_NOTAS> LOG_NOTAS { get; set; }
    }
}
