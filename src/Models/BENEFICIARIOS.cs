/*
 * Row under a SOCIO with NOMBRE, CEDULA, an optional FECHA_NACIMIENTO, DIRECCION and PORCENTAJE,
 * and three references set apart from their int fields.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class BENEFICIARIOS
    {
        public int ID { get; set; }
        public int SOCIO { get; set; }
        public string NOMBRE { get; set; }
        public string CEDULA { get; set; }
        public Nullable<System.DateTime> FECHA_NACIMIENTO { get; set; }
        public string DIRECCION { get; set; }
        /// <summary>
        /// The class puts no bound on PORCENTAJE and does not relate the rows that share a SOCIO,
        /// so checks on totals belong to the callers.
        /// </summary>
        public Nullable<decimal> PORCENTAJE { get; set; }
        public int TIPO_BENEFICIARIO { get; set; }
        public int PARENTESCO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        public virtual PARENTESCO PARENTESCO1 { get; set; }
        public virtual PERSONA PERSONA { get; set; }
        public virtual TIPO_BENEFICIARIO TIPO_BENEFICIARIO1 { get; set; }
    }
}
