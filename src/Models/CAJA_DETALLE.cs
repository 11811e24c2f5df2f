/*
 * Detail line holding a string ID_CAJA and CONSECUTIVO, a nullable CANTIDAD, INTERES and
 * SALDO_ACTUAL, and optional PRESTAMO or APORTACION numbers.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class CAJA_DETALLE
    {
        public int ID { get; set; }
        public string ID_CAJA { get; set; }
        public string CONSECUTIVO { get; set; }
        public int TRANSACCION_CAJA { get; set; }
        public int CUOTA { get; set; }
        public Nullable<decimal> CANTIDAD { get; set; }
        public Nullable<decimal> INTERES { get; set; }
        public Nullable<decimal> SALDO_ACTUAL { get; set; }
        /// <summary>
        /// Both are nullable, so the class allows either one, both or neither to be set.
        /// </summary>
        public Nullable<int> PRESTAMO { get; set; }
        public Nullable<int> APORTACION { get; set; }
        public string PERIODO { get; set; }
        public Nullable<int> ANIO { get; set; }
        public Nullable<int> TIPO_PAGO { get; set; }
    }
}
