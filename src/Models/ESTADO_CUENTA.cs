/*
 * Flat row of per-SOCIO figures for a PERIODO, holding employee data, the ingreso and updated
 * periods, contribution, savings and loan amounts, and an applied marker with its date and user;
 * it has no ID property and no navigation properties.
 */
namespace QuadeVan.Models
{
    using System;
    
    public partial class ESTADO_CUENTA
    {
        public int SOCIO { get; set; }
        public string NO_EMPLEADO { get; set; }
        public string NOMBRES { get; set; }
        public Nullable<System.DateTime> FECHA_INGRESO { get; set; }
        public string PERIODOINGRESO { get; set; }
        public Nullable<System.DateTime> FECHAPAGOINGRESO { get; set; }
        public string PERIODOACTUALIZADO { get; set; }
        public Nullable<System.DateTime> FECHAPAGOACTUALIZADO { get; set; }
        public string TIPO_PAGO { get; set; }
        public string TELEFONO { get; set; }
        public string CELULAR { get; set; }
        /// <summary>
        /// SALARIO and every amount below are Nullable&lt;decimal&gt;, so a missing value arrives
        /// as null, not 0; totals must handle null explicitly, since in C# 100 + null yields null.
        /// </summary>
        public Nullable<decimal> SALARIO { get; set; }
        public string AGENCIA { get; set; }
        public string PERIODO { get; set; }
        public string PERIODOANT { get; set; }
        public string PERIODODESC { get; set; }
        public string DESCRIPCION { get; set; }
        public Nullable<decimal> APORTACION_CUOTA { get; set; }
        public Nullable<decimal> ACUMULADO_APORTACION { get; set; }
        public Nullable<decimal> AHORRO_CUOTA { get; set; }
        public Nullable<decimal> AHORRO_APLICACION { get; set; }
        public Nullable<decimal> ACUMULADO_AHORRO { get; set; }
        public Nullable<decimal> PRESTAMOS_NEW { get; set; }
        public Nullable<decimal> ABONO_PRESTAMOS { get; set; }
        public Nullable<decimal> SALDO_PRESTAMOS { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_CREACION { get; set; }
        /// <summary>
        /// APLICADO is stored as text and pairs with FECHA_APLICADO and USUARIO_APLICO.
        /// </summary>
        public string APLICADO { get; set; }
        public Nullable<System.DateTime> FECHA_APLICADO { get; set; }
        public string USUARIO_APLICO { get; set; }
    }
}
