/*
 * A member's loan request: loan type, currency, amount, term, reason, reference and status are int
 * keys, each with a virtual navigation object below, plus period and audit fields.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class PRESTAMO_SOLICITUD
    {
        public int ID { get; set; }
        public int SOCIO { get; set; }
        /// <summary>
        /// Only the guarantor key is nullable, so a request may have none.
        /// </summary>
        public Nullable<int> FIADOR { get; set; }
        public int TIPO_PRESTAMO { get; set; }
        public System.DateTime FECHA_SOLICITUD { get; set; }
        public int MONEDA { get; set; }
        public decimal MONTO { get; set; }
        public decimal PLAZO { get; set; }
        public string RAZON { get; set; }
        public int REFERENCIA { get; set; }
        public int ESTADO { get; set; }
        public string PERIODO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        public virtual ESTADO_PRESTAMO ESTADO_PRESTAMO { get; set; }
        /// <summary>
        /// There are two PERSONA properties. The 1 suffix only keeps their names apart, so check
        /// the mapping before assuming which key each one follows.
        /// </summary>
        public virtual PERSONA PERSONA { get; set; }
        public virtual PERSONA PERSONA1 { get; set; }
        public virtual REFERENCIA_PRESTAMO REFERENCIA_PRESTAMO { get; set; }
        public virtual TIPO_MONEDA TIPO_MONEDA { get; set; }
    }
}
