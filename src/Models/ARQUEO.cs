/*
 * Data row with opening and closing user and date pairs whose dates are both nullable, plus audit
 * fields and a TRANSACCION_CAJA reference.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class ARQUEO
    {
        public int ID { get; set; }
        public int TRANSACCION { get; set; }
        public string USUARIO_APERTURA { get; set; }
        public Nullable<System.DateTime> FECHA_APERTURA { get; set; }
        public string USUARIO_CIERRE { get; set; }
        /// <summary>
        /// The class allows a set FECHA_APERTURA with a null FECHA_CIERRE.
        /// </summary>
        public Nullable<System.DateTime> FECHA_CIERRE { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        /// <summary>
        /// This reference is set independently of the int TRANSACCION.
        /// </summary>
        public virtual TRANSACCION_CAJA TRANSACCION_CAJA { get; set; }
    }
}
