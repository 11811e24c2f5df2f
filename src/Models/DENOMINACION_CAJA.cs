/*
 * Entity row holding a DENOMINACION and its CANTIDAD for a TRANSACCION_CAJA and ID_CAJA, with
 * audit fields and a TIPO_DENOMINACION navigation.
 */
namespace QuadeVan.Models
{
    using System;
    
    public partial class DENOMINACION_CAJA
    {
        public int ID { get; set; }
        public int TRANSACCION_CAJA { get; set; }
        public string ID_CAJA { get; set; }
        public string CONSECUTIVO { get; set; }
        public int DENOMINACION { get; set; }
        public Nullable<System.DateTime> FECHA_TRANSACCION { get; set; }
        public int CANTIDAD { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
        public string RECIBIDA { get; set; }
        public string ENTREGADA { get; set; }
    
        /// <summary>
        /// Virtual, so Entity Framework can lazy-load the related row through a proxy when lazy
        /// loading is on.
        /// </summary>
        public virtual TIPO_DENOMINACION TIPO_DENOMINACION { get; set; }
    }
}
