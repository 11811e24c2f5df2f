/*
 * Data row linked by ID_PRESTAMO_SOLICITUD, with review and creation dates, a bool ACTIVO, a
 * FUENTE string and three vote counts.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class APROBACION
    {
        public int ID { get; set; }
        public int ID_PRESTAMO_SOLICITUD { get; set; }
        public Nullable<System.DateTime> FECHA_REVISION { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public bool ACTIVO { get; set; }
        /// <summary>
        /// The three counts are independent ints, so any check on how they add up is left to the
        /// callers.
        /// </summary>
        public int CANTIDAD_VOTO { get; set; }
        public int CANTIDAD_APROBADO { get; set; }
        public int CANTIDAD_RECHAZADO { get; set; }
        public string FUENTE { get; set; }
    }
}
