/*
 * Data row for a SOCIO, TIPO_ACCION and TIPO_PAGO in a string PERIODO, with MONTO_ANTERIOR and
 * MONTO_NUEVO and audit fields.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class ACC_CAMBIO
    {
        public int ID { get; set; }
        public int SOCIO { get; set; }
        public int TIPO_ACCION { get; set; }
        public int TIPO_PAGO { get; set; }
        public string PERIODO { get; set; }
        /// <summary>
        /// Either amount may be null, and MONTO_NUEVO - MONTO_ANTERIOR is then null too: for
        /// example, null - 50 gives null.
        /// </summary>
        public Nullable<decimal> MONTO_ANTERIOR { get; set; }
        public Nullable<decimal> MONTO_NUEVO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        /// <summary>
        /// Both references are set apart from the int fields TIPO_ACCION and TIPO_PAGO, and this
        /// class does not keep them in step.
        /// </summary>
        public virtual TIPO_ACCION TIPO_ACCION1 { get; set; }
        public virtual TIPO_PAGO TIPO_PAGO1 { get; set; }
    }
}
