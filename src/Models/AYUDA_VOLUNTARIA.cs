/*
 * Data row with a required MONTO, a string PERIODO_INICIO, a nullable CUOTAS, an ACTIVO string and
 * audit fields.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class AYUDA_VOLUNTARIA
    {
        public int ID { get; set; }
        public int SOCIO { get; set; }
        public string DESCRIPCION { get; set; }
        public decimal MONTO { get; set; }
        public string PERIODO_INICIO { get; set; }
        /// <summary>
        /// A null CUOTAS is distinct from 0, so any code that treats it as zero has to do so
        /// explicitly.
        /// </summary>
        public Nullable<int> CUOTAS { get; set; }
        public string ACTIVO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    }
}
