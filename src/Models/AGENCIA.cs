/*
 * Plain data row with an int ID, the text fields NOMBRE, DIRECCION and TELEFONO, and audit fields.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class AGENCIA
    {
        public int ID { get; set; }
        public string NOMBRE { get; set; }
        public string DIRECCION { get; set; }
        /// <summary>
        /// Because TELEFONO is a string, leading zeros and symbols are kept as typed.
        /// </summary>
        public string TELEFONO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    }
}
