/*
 * A member's revaluation over a date range, with an optional agency, an amount, two exchange rates
 * and a type.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class REVALORIZACION
    {
        public int ID { get; set; }
        public System.DateTime FECHA_INICIO { get; set; }
        public System.DateTime FECHA_FIN { get; set; }
        public int SOCIO_ID { get; set; }
        public Nullable<int> AGENCIA { get; set; }
        /// <summary>
        /// The 1 suffix is needed because C# forbids a member having the same name as its class.
        /// </summary>
        public decimal REVALORIZACION1 { get; set; }
        public decimal TIPO_CAMBIO_D { get; set; }
        public decimal TIPO_CAMBIO_H { get; set; }
        public string TIPO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
    }
}
