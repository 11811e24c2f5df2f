/*
 * Row with an ID and a nullable MONTO_AYUDA_FUNERAL, where null is different from zero.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class CONFIGURACION
    {
        public int ID { get; set; }
        public Nullable<decimal> MONTO_AYUDA_FUNERAL { get; set; }
    }
}
