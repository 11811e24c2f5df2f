/*
 * Describes a lookup row with an id, a description and an ACTIVO flag. The constructor starts both
 * related collections as empty sets, so callers can add children without a null check.
 */
namespace QuadeVan.Models
{
    using System.Collections.Generic;
    
    public class TIPO_ACCION
    {
        public TIPO_ACCION()
        {
            this.ACCION_SOCIO = new HashSet<ACCION_SOCIO>();
            this.ACC_CAMBIO = new HashSet<ACC_CAMBIO>();
        }
    
        public int ID { get; set; }
        public string DESCRIPCION { get; set; }
        /// <summary>
        /// ACTIVO is a string, not a bool, so this type does not limit which values mean active.
        /// </summary>
        public string ACTIVO { get; set; }
    
        public virtual ICollection<ACCION_SOCIO> ACCION_SOCIO { get; set; }
        public virtual ICollection<ACC_CAMBIO> ACC_CAMBIO { get; set; }
    }
}
