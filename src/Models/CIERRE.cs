/*
 * Header row per ANO_FISCAL and TIPO with UTILIDAD, RESERVA_EDUCACION, CANT_SOCIO_ACTV and an
 * APLICADO string, whose constructor creates an empty CIERRE_DETALLE set.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class CIERRE
    {
        public CIERRE()
        {
            // Each CIERRE_DETALLE carries its own ANO_FISCAL and TIPO, and adding it to this set
            // does not copy those values over.
            this.CIERRE_DETALLE = new HashSet<CIERRE_DETALLE>();
        }
    
        public int ANO_FISCAL { get; set; }
        public string TIPO { get; set; }
        public decimal UTILIDAD { get; set; }
        public string NOTA { get; set; }
        public string APLICADO { get; set; }
        public decimal RESERVA_EDUCACION { get; set; }
        public int CANT_SOCIO_ACTV { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_CREACION { get; set; }
    
        public virtual ICollection<CIERRE_DETALLE> CIERRE_DETALLE { get; set; }
    }
}
