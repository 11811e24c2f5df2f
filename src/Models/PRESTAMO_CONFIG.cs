/*
 * Loan settings row that ties a loan type and a pay type to an interest rate, a minimum and
 * maximum term, quotas per year and audit fields.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class PRESTAMO_CONFIG
    {
        public int ID { get; set; }
        public int TIPO_PRESTAMO { get; set; }
        public int TIPO_PAGO { get; set; }
        public decimal INTERES { get; set; }
        public decimal PLAZO_MINIMO { get; set; }
        public decimal PLAZO_MAXIMO { get; set; }
        public int CUOTA_X_YEAR { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        /// <summary>
        /// The 1 suffix keeps this name apart from the int TIPO_PAGO property above.
        /// </summary>
        public virtual TIPO_PAGO TIPO_PAGO1 { get; set; }
        public virtual TIPO_PRESTAMO TIPO_PRESTAMO1 { get; set; }
    }
}
