/*
 * Describes a lookup row of id and description. The constructor starts its APORTACION and PRESTAMO
 * collections as empty sets, so related rows can be added without a null check.
 */
namespace QuadeVan.Models
{
    using System.Collections.Generic;
    
    public class TIPO_DEDUCCION
    {
        public TIPO_DEDUCCION()
        {
            this.APORTACION = new HashSet<APORTACION>();
            this.PRESTAMO = new HashSet<PRESTAMO>();
        }
    
        public int ID { get; set; }
        public string DESCRIPCION { get; set; }
    
        public virtual ICollection<APORTACION> APORTACION { get; set; }
        public virtual ICollection<PRESTAMO> PRESTAMO { get; set; }
    }
}
