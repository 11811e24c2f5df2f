/*
 * Describes a denomination row that belongs to one currency and has a classification and an
 * optional value. The constructor starts its two child collections as empty sets.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class TIPO_DENOMINACION
    {
        public TIPO_DENOMINACION()
        {
            this.ARQUEO_DETALLE = new HashSet<ARQUEO_DETALLE>();
            this.DENOMINACION_CAJA = new HashSet<DENOMINACION_CAJA>();
        }
    
        public int ID { get; set; }
        public string DESCRIPCION { get; set; }
        /// <summary>
        /// MONEDA holds the currency id as a plain int next to the TIPO_MONEDA reference. Nothing
        /// in this class keeps the two pointing at the same currency.
        /// </summary>
        public int MONEDA { get; set; }
        public string CLASIFICACION { get; set; }
        /// <summary>
        /// VALOR is nullable, so a denomination can exist with no value set. Sums over it must
        /// handle null.
        /// </summary>
        public Nullable<decimal> VALOR { get; set; }
    
        public virtual ICollection<ARQUEO_DETALLE> ARQUEO_DETALLE { get; set; }
        public virtual TIPO_MONEDA TIPO_MONEDA { get; set; }
        public virtual ICollection<DENOMINACION_CAJA> DENOMINACION_CAJA { get; set; }
    }
}
