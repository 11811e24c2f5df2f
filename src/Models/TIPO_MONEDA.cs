/*
 * Describes a currency lookup row with a description, a symbol and audit fields. Loan requests,
 * denominations, funds and loans all point back to it, and the constructor starts those four
 * back-collections as empty sets.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class TIPO_MONEDA
    {
        /// <summary>
        /// Using HashSet means adding the same object twice keeps a single entry, judged by the
        /// element type's own equality. Replacing a collection property later removes that
        /// guarantee.
        /// </summary>
        public TIPO_MONEDA()
        {
            this.PRESTAMO_SOLICITUD = new HashSet<PRESTAMO_SOLICITUD>();
            this.TIPO_DENOMINACION = new HashSet<TIPO_DENOMINACION>();
            this.TIPO_FONDO = new HashSet<TIPO_FONDO>();
            this.PRESTAMO = new HashSet<PRESTAMO>();
        }
    
        public int ID { get; set; }
        public string DESCRIPCION { get; set; }
        /// <summary>
        /// SIMBOLO is a free string with no length or format rule here.
        /// </summary>
        public string SIMBOLO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        public virtual ICollection<PRESTAMO_SOLICITUD> PRESTAMO_SOLICITUD { get; set; }
        public virtual ICollection<TIPO_DENOMINACION> TIPO_DENOMINACION { get; set; }
        public virtual ICollection<TIPO_FONDO> TIPO_FONDO { get; set; }
        public virtual ICollection<PRESTAMO> PRESTAMO { get; set; }
    }
}
