/*
 * Row recording CUOTA_ANTERIOR and CUOTA_NUEVA for a SOCIO in a PERIODO. Both are required
 * decimals, so their difference is never null: for example, 150 - 100 = 50.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class CAMBIO_CAHORRO
    {
        public int ID { get; set; }
        public int SOCIO { get; set; }
        public decimal CUOTA_ANTERIOR { get; set; }
        public decimal CUOTA_NUEVA { get; set; }
        public string PERIODO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    }
}
