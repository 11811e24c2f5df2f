/*
 * Header row per PERIODO and TIPO_PAGO with an APLICADO string flag and creation and application
 * audit fields, whose constructor starts PLANILLA_DETALLE empty.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class PLANILLA
    {
        public PLANILLA()
        {
            // Each detail row carries its own PERIODO and TIPO_PAGO, and adding it here does not
            // set them.
            this.PLANILLA_DETALLE = new HashSet<PLANILLA_DETALLE>();
        }
    
        public string PERIODO { get; set; }
        public int TIPO_PAGO { get; set; }
        public string APLICADO { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_APLICACION { get; set; }
        public string USUARIO_APLICACION { get; set; }
    
        public virtual ICollection<PLANILLA_DETALLE> PLANILLA_DETALLE { get; set; }
    }
}
