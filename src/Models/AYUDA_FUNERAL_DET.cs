/*
 * Line rows for a PERIODO in which each LINEA carries SOCIO_OCURRENCIA and SOCIO as two separate
 * ints, a required MONTO, and the fields PAGADO, FECHA_PAGO and USUARIO_PAGO.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class AYUDA_FUNERAL_DET
    {
        public string PERIODO { get; set; }
        public int LINEA { get; set; }
        public int SOCIO_OCURRENCIA { get; set; }
        public int SOCIO { get; set; }
        public int TIPO_PAGO { get; set; }
        public int TIPO_PAGO_SOCIO { get; set; }
        public decimal MONTO { get; set; }
        public string PAGADO { get; set; }
        public Nullable<System.DateTime> FECHA_PAGO { get; set; }
        public string USUARIO_PAGO { get; set; }
        public string ROC { get; set; }
        public string CONSECUTIVO { get; set; }
    }
}
