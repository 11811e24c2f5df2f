/*
 * Detail row whose MONTO, FECHA_TRANSACCION, ANIO, PERIODO and TIPO_PAGO are required, with
 * payment fields left empty until they are set.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class APORTACION_DETALLE
    {
        public int ID { get; set; }
        public int APORTACION { get; set; }
        public int CUOTA { get; set; }
        public decimal MONTO { get; set; }
        public System.DateTime FECHA_TRANSACCION { get; set; }
        public int ANIO { get; set; }
        public string PERIODO { get; set; }
        public int TIPO_PAGO { get; set; }
        /// <summary>
        /// PAGADO is a string and FECHA_PAGO is nullable, and the class does not tie them together,
        /// so a row can have one without the other.
        /// </summary>
        public string PAGADO { get; set; }
        public Nullable<System.DateTime> FECHA_PAGO { get; set; }
        public string USUARIO_PAGO { get; set; }
        public string ROC { get; set; }
        public Nullable<int> TIPO_PAGO_PLANILLA { get; set; }
    }
}
