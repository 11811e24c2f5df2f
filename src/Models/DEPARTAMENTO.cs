/*
 * Entity for a DEPARTAMENTO row with audit fields and the MUNICIPIO and PERSONA rows that refer to
 * it.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public partial class DEPARTAMENTO
    {
        public DEPARTAMENTO()
        {
            // Starting with empty sets lets callers add related rows before any load without a
            // null check.
            this.MUNICIPIO = new HashSet<MUNICIPIO>();
            this.PERSONA = new HashSet<PERSONA>();
        }
    
        public int ID { get; set; }
        /// <summary>
        /// Named DEPARTAMENTO1 because a C# member cannot share its enclosing class's name.
        /// </summary>
        public string DEPARTAMENTO1 { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        public virtual ICollection<MUNICIPIO> MUNICIPIO { get; set; }
        public virtual ICollection<PERSONA> PERSONA { get; set; }
    }
}
