/*
 * Detail row giving a CANTIDAD for each DENOMINACION under an ARQUEO, with a TIPO_DENOMINACION
 * reference kept apart from that int.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class ARQUEO_DETALLE
    {
        public int ID { get; set; }
        public int ARQUEO { get; set; }
        public int DENOMINACION { get; set; }
        public int CANTIDAD { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
    
        public virtual TIPO_DENOMINACION TIPO_DENOMINACION { get; set; }
    }
}
