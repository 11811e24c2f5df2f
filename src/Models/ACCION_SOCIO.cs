/*
 * Plain data row with no logic: an ID, the ints SOCIO and TIPO_ACCION, an optional MONTO, an
 * ACTIVO string and audit fields.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class ACCION_SOCIO
    {
        public int ID { get; set; }
        public int SOCIO { get; set; }
        public int TIPO_ACCION { get; set; }
        /// <summary>
        /// Nullable, so an unset MONTO (null) stays distinct from 0, and arithmetic on it gives
        /// null unless the caller coalesces.
        /// </summary>
        public Nullable<decimal> MONTO { get; set; }
        public string ACTIVO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        public virtual TIPO_ACCION TIPO_ACCION1 { get; set; }
    }
}
