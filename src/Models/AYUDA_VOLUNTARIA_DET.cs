/*
 * Detail row per PERIODO and SOCIO under the int AYUDA_VOLUNTARIA, with a required MONTO and
 * payment fields left empty until set.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class AYUDA_VOLUNTARIA_DET
    {
        public int ID { get; set; }
        public int AYUDA_VOLUNTARIA { get; set; }
        public string PERIODO { get; set; }
        public int SOCIO { get; set; }
        public decimal MONTO { get; set; }
        public string PAGADO { get; set; }
        public Nullable<System.DateTime> FECHA_PAGO { get; set; }
        public string USUARIO_PAGO { get; set; }
        public string ROC { get; set; }
    }
}
