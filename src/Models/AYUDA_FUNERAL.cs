/*
 * Data row with no ID: it holds PERIODO, SOCIO and TIPO_PAGO, the occurrence details, and an
 * APLICADO string flag with who applied it and when.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class AYUDA_FUNERAL
    {
        public string PERIODO { get; set; }
        public int SOCIO { get; set; }
        public int TIPO_PAGO { get; set; }
        public int TIPO_PAGO_SOCIO { get; set; }
        public int PARENTESCO { get; set; }
        public System.DateTime FECHA_OCURRENCIA { get; set; }
        public string NOMBRE_FALLECIDO { get; set; }
        /// <summary>
        /// TIPO_CAMBIO is nullable, so a product with a missing value is null: for example, 100m *
        /// null gives null.
        /// </summary>
        public Nullable<decimal> TIPO_CAMBIO { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_CREACION { get; set; }
        public string APLICADO { get; set; }
        public Nullable<System.DateTime> FECHA_APLICACION { get; set; }
        public string USUARIO_APLICO { get; set; }
        public string ROC { get; set; }
        public string CONSECUTIVO { get; set; }
    }
}
