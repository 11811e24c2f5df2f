/*
 * A schedule row shaped like PRESTAMO_DETALLE but without its payment, payroll and modification
 * fields. PRESTAMO_TEMP holds these rows in its PRESTAMO_DETALLE_TEMP collection.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class PRESTAMO_DETALLE_TEMP
    {
        public int ID { get; set; }
        public int PRESTAMO { get; set; }
        public System.DateTime FECHA { get; set; }
        public int CANT_CUOTA { get; set; }
        public decimal CUOTA { get; set; }
        public decimal AMORTIZACION { get; set; }
        public decimal INTERES { get; set; }
        public decimal SALDO_PRINCIPAL { get; set; }
        public string PAGADA { get; set; }
        public bool APLICA_INTERES { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
    }
}
