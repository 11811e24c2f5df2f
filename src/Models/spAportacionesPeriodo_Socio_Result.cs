/*
 * Holds one flat row of a member's contribution line, carrying its header, period, amounts and
 * payment status. It has only settable properties and no logic.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spAportacionesPeriodo_Socio_Result
    {
        public int APORTACION { get; set; }
        public int SOCIO { get; set; }
        public string NO_EMPLEADO { get; set; }
        public string NOMBRES { get; set; }
        public bool ESTADO { get; set; }
        public Nullable<int> ANIO { get; set; }
        public Nullable<decimal> TIPO_CAMBIO { get; set; }
        public string TIPO_DEDUCCION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        /// <summary>
        /// FECHA_USUARIO is a string, not a date, so comparing or sorting by it follows text order
        /// rather than time order.
        /// </summary>
        public string FECHA_USUARIO { get; set; }
        public int LINEA { get; set; }
        public int CUOTA { get; set; }
        public System.DateTime FECHA_TRANSACCION { get; set; }
        public Nullable<System.DateTime> FECHA_PAGO { get; set; }
        public string USUARIO_PAGO { get; set; }
        /// <summary>
        /// PAGADO is a string flag, so its allowed values are not fixed by this type.
        /// </summary>
        public string PAGADO { get; set; }
        public string PERIODO { get; set; }
        public decimal MONTO { get; set; }
        /// <summary>
        /// MONTO and MONTO_D are two separate required decimals. Nothing here derives one from the
        /// other or from TIPO_CAMBIO.
        /// </summary>
        public decimal MONTO_D { get; set; }
        public int ANIO_DETALLE { get; set; }
        public Nullable<int> ROC { get; set; }
        /// <summary>
        /// The period bounds are strings, so they cannot be compared as dates without parsing.
        /// </summary>
        public string periodoInicio { get; set; }
        public string periodoFin { get; set; }
    }
}
