/*
 * One instalment row of a loan schedule: its due date, instalment number, quota split into
 * amortization and interest, and remaining principal, plus payment, cash, payroll and audit
 * fields. It holds only the PRESTAMO key and has no navigation object.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class PRESTAMO_DETALLE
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
        /// <summary>
        /// Payment date, cash transaction and the payroll pay types are nullable, so a row can be
        /// stored without them.
        /// </summary>
        public Nullable<System.DateTime> FECHA_PAGO { get; set; }
        public string USUARIO_PAGO { get; set; }
        public string ROC { get; set; }
        public string CONSECUTIVO { get; set; }
        public Nullable<int> TRANSACCION_CAJA { get; set; }
        public bool APLICA_INTERES { get; set; }
        public string PLANILLA { get; set; }
        public Nullable<int> TIPO_PAGO_PLANILLA { get; set; }
        public string PERIODO { get; set; }
        public Nullable<int> TIPO_PAGO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    }
}
