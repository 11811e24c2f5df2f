/*
 * Detail row whose int AHORRO and AHORRO1 reference are separate members that this class does not
 * sync.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class AHORRO_DETALLE
    {
        public int ID { get; set; }
        public int AHORRO { get; set; }
        public string TRANSACCION { get; set; }
        /// <summary>
        /// MONTO and FECHA_TRANSACCION are non-nullable, so a new object carries 0 and
        /// DateTime.MinValue rather than null.
        /// </summary>
        public decimal MONTO { get; set; }
        public int MONEDA { get; set; }
        public System.DateTime FECHA_TRANSACCION { get; set; }
        /// <summary>
        /// Being a bool, EXTRAORDINARIO defaults to false.
        /// </summary>
        public bool EXTRAORDINARIO { get; set; }
        public string USUARIO_TRANSACCION { get; set; }
        public string ROC { get; set; }
        public string CONSECUTIVO { get; set; }
        /// <summary>
        /// TRANSACCION_CAJA, TIPO_PAGO and TIPO_PAGO_PLANILLA are nullable ints, so null is
        /// different from 0.
        /// </summary>
        public Nullable<int> TRANSACCION_CAJA { get; set; }
        public string PERIODO { get; set; }
        public Nullable<int> TIPO_PAGO { get; set; }
        public string CONCEPTO { get; set; }
        public string CHEQUE { get; set; }
        public string PLANILLA { get; set; }
        public Nullable<int> TIPO_PAGO_PLANILLA { get; set; }
    
        public virtual AHORRO AHORRO1 { get; set; }
    }
}
