/*
 * Lookup entity for an ESTADO_PRESTAMO with DESCRIPCION and audit fields, plus the
 * PRESTAMO_SOLICITUD and PRESTAMO rows that point to it.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public partial class ESTADO_PRESTAMO
    {
        public ESTADO_PRESTAMO()
        {
            // Both collections start empty, so code can add to them or enumerate them before they
            // are loaded.
            this.PRESTAMO_SOLICITUD = new HashSet<PRESTAMO_SOLICITUD>();
            this.PRESTAMO = new HashSet<PRESTAMO>();
        }
    
        public int ID { get; set; }
        public string DESCRIPCION { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        public virtual ICollection<PRESTAMO_SOLICITUD> PRESTAMO_SOLICITUD { get; set; }
        public virtual ICollection<PRESTAMO> PRESTAMO { get; set; }
    }
}
