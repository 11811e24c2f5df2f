/*
 * Describes a loan-type lookup row with a description and audit fields. The constructor starts its
 * PRESTAMO_CONFIG and PRESTAMO collections as empty sets.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class TIPO_PRESTAMO
    {
        /// <summary>
        /// Both collections start as empty HashSets, so iterating them on a new instance yields
        /// nothing rather than throwing.
        /// </summary>
        public TIPO_PRESTAMO()
        {
            this.PRESTAMO_CONFIG = new HashSet<PRESTAMO_CONFIG>();
            this.PRESTAMO = new HashSet<PRESTAMO>();
        }
    
        public int ID { get; set; }
        public string DESCRIPCION { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        public virtual ICollection<PRESTAMO_CONFIG> PRESTAMO_CONFIG { get; set; }
        public virtual ICollection<PRESTAMO> PRESTAMO { get; set; }
    }
}
