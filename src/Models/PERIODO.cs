/*
 * Row keyed by a string ID with an int TIPO_PAGO, NUMERO and YEAR as strings, three required
 * dates, and ESTADO and DESCRIPCION strings.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class PERIODO
    {
        public string ID { get; set; }
        public int TIPO_PAGO { get; set; }
        public string NUMERO { get; set; }
        public string YEAR { get; set; }
        /// <summary>
        /// All three dates are non-nullable, and the class does not check that FECHA_DESDE falls on
        /// or before FECHA_HASTA.
        /// </summary>
        public System.DateTime FECHA_DESDE { get; set; }
        public System.DateTime FECHA_HASTA { get; set; }
        public System.DateTime FECHA_PAGO { get; set; }
        public string ESTADO { get; set; }
        public string DESCRIPCION { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        public virtual TIPO_PAGO TIPO_PAGO1 { get; set; }
    }
}
