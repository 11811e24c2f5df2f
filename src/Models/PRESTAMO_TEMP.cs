/*
 * A draft loan record keyed to a request ID (SOLICITUD). It holds dates, amount, term, currency,
 * rates, total and payment fields, and its draft schedule rows sit in PRESTAMO_DETALLE_TEMP.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class PRESTAMO_TEMP
    {
        public PRESTAMO_TEMP()
        {
            // The collection starts as an empty HashSet, so callers can add schedule rows to a new
            // instance without a null check. A set also ignores a second add of the same object.
            this.PRESTAMO_DETALLE_TEMP = new HashSet<PRESTAMO_DETALLE_TEMP>();
        }
    
        public int ID { get; set; }
        public int SOLICITUD { get; set; }
        public int SOCIO { get; set; }
        public int TIPO_PRESTAMO { get; set; }
        public System.DateTime FECHA_INICIO { get; set; }
        public System.DateTime FECHA_FIN { get; set; }
        public System.DateTime FECHA_PAGO { get; set; }
        public decimal MONTO { get; set; }
        /// <summary>
        /// PLAZO is an int here but a decimal in PRESTAMO_SOLICITUD, so a cast between them drops
        /// any fraction.
        /// </summary>
        public int PLAZO { get; set; }
        public int MONEDA { get; set; }
        public string RAZON { get; set; }
        public int REFERENCIA { get; set; }
        public int ESTADO { get; set; }
        public decimal INTERES_PRINCIPAL { get; set; }
        public decimal TASA_INTERES { get; set; }
        public decimal TOTAL { get; set; }
        public string DESEMBOLSO { get; set; }
        public int TIPO_PAGO { get; set; }
        public string PERIODO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
    
        public virtual ICollection<PRESTAMO_DETALLE_TEMP> PRESTAMO_DETALLE_TEMP { get; set; }
    }
}
