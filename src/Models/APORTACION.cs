/*
 * Data row with SOCIO, TIPO_DEDUCCION and a nullable RETIROS, plus a TIPO_DEDUCCION1 reference
 * kept apart from the int.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class APORTACION
    {
        public int ID { get; set; }
        public int SOCIO { get; set; }
        public int TIPO_DEDUCCION { get; set; }
        public Nullable<decimal> RETIROS { get; set; }
    
        public virtual TIPO_DEDUCCION TIPO_DEDUCCION1 { get; set; }
    }
}
