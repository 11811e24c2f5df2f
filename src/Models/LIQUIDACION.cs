/*
 * Entity row for a LIQUIDACION of one SOCIO, holding identity and dates, principal and interest
 * split per concept, further amounts and an exchange rate, and applied and annulled markers, each
 * with its own date and user.
 */
namespace QuadeVan.Models
{
    using System;
    
    public partial class LIQUIDACION
    {
        /// <summary>
        /// Named LIQUIDACION1 because a C# member cannot share its enclosing class's name.
        /// </summary>
        public int LIQUIDACION1 { get; set; }
        public int SOCIO { get; set; }
        public string NOMBRE { get; set; }
        public string AGENCIA { get; set; }
        public string NO_EMPLEADO { get; set; }
        /// <summary>
        /// Unlike most models here, these dates and amounts are non-nullable, so a database NULL in
        /// these columns cannot be materialized, and an unset value reads as DateTime.MinValue or
        /// 0.
        /// </summary>
        public System.DateTime FECHA_INGRESO { get; set; }
        public System.DateTime FECHA_SALIDA { get; set; }
        public decimal APORTACIONES { get; set; }
        public decimal AHORRO { get; set; }
        public decimal PRINCIPAL_REGULAR { get; set; }
        public decimal INTERES_REGULAR { get; set; }
        public decimal PRINCIPAL_ESCOLAR { get; set; }
        public decimal INTERES_ESCOLAR { get; set; }
        public decimal PRINCIPAL_RAPIDOS { get; set; }
        public decimal INTERES_RAPIDOS { get; set; }
        public decimal DOCUMENTO_LEGAL { get; set; }
        public decimal AYUDA_FUNERAL { get; set; }
        public decimal TIPO_CAMBIO { get; set; }
        public decimal NOTA_CREDITO { get; set; }
        public string MOTIVO_BAJA { get; set; }
        public string ULTIMO_PP { get; set; }
        public decimal SALDO_PENDIENTE { get; set; }
        /// <summary>
        /// FECHA_RECUPERACION is text, not a DateTime, so it is neither checked nor compared as a
        /// date.
        /// </summary>
        public string FECHA_RECUPERACION { get; set; }
        public System.DateTime FECHA_ULTIMOPP { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_CREACION { get; set; }
        public string APLICADO { get; set; }
        public Nullable<System.DateTime> FECHA_APLICACION { get; set; }
        public string USUARIO_APLICACION { get; set; }
        public string ANULADO { get; set; }
        public Nullable<System.DateTime> FECHA_ANULACION { get; set; }
        public string USUARIO_ANULACION { get; set; }
        public int TIPO_PAGO { get; set; }
    }
}
