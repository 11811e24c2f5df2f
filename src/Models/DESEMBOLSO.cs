/*
 * Entity row for a DESEMBOLSO, holding date, user, cheque and remark, the PRESTAMO it belongs to,
 * and audit fields.
 */
namespace QuadeVan.Models
{
    using System;
    
    public partial class DESEMBOLSO
    {
        public int ID { get; set; }
        public Nullable<System.DateTime> FECHA_DESEMBOLSO { get; set; }
        public string USUARIO_DESEMBOLSO { get; set; }
        public string CHEQUE { get; set; }
        public string OBSERVACION { get; set; }
        public int PRESTAMO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        /// <summary>
        /// The navigation has the suffix 1 because PRESTAMO already names the integer column.
        /// </summary>
        public virtual PRESTAMO PRESTAMO1 { get; set; }
    }
}
