/*
 * Has no ID property, and of its fields only TRANSACCION_CAJA is nullable; the others are strings
 * or required ints.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class APLICACION_AHORRO
    {
        public string PERIODO { get; set; }
        public int SOCIO { get; set; }
        public int TIPO_PAGO { get; set; }
        public string ROC { get; set; }
        public Nullable<int> TRANSACCION_CAJA { get; set; }
        public string CONSECUTIVO { get; set; }
    }
}
