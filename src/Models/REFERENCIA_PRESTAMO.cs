/*
 * Loan reference lookup row, the target of the REFERENCIA_PRESTAMO navigation on
 * PRESTAMO_SOLICITUD: an ID, a description and audit fields.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class REFERENCIA_PRESTAMO
    {
        public int ID { get; set; }
        public string DESCRIPCION { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    }
}
