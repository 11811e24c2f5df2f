/*
 * Holds a dated pair of decimal values, COMPRA and VENTA, with no logic relating the two.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class TIPO_CAMBIO
    {
        public int ID { get; set; }
        public System.DateTime FECHA { get; set; }
        public decimal COMPRA { get; set; }
        public decimal VENTA { get; set; }
    }
}
