/*
 * Data row with ORIGEN, DESTINO, NOTA and creation audit fields, where ACTIVA is held as a string
 * rather than a bool.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class ALERTAS
    {
        public int ID { get; set; }
        public string ORIGEN { get; set; }
        public string DESTINO { get; set; }
        public string NOTA { get; set; }
        public string ACTIVA { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
    }
}
