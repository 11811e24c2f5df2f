/*
 * Row with NOMBRE, CARGO, an ACTIVO string flag and audit fields, and no references to other
 * classes.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class PERSONAL
    {
        public int ID { get; set; }
        public string NOMBRE { get; set; }
        public string CARGO { get; set; }
        public string ACTIVO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    }
}
