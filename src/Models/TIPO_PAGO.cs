/*
 * Describes a payment-type lookup row with a description, an optional day count and audit fields.
 * The constructor starts the four collections that refer back to it as empty sets.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class TIPO_PAGO
    {
        /// <summary>
        /// Each collection begins empty rather than null, so code reading the count of a new
        /// instance gets 0 instead of a null reference error.
        /// </summary>
        public TIPO_PAGO()
        {
            this.PRESTAMO_CONFIG = new HashSet<PRESTAMO_CONFIG>();
            this.PERIODO = new HashSet<PERIODO>();
            this.PERSONA = new HashSet<PERSONA>();
            this.ACC_CAMBIO = new HashSet<ACC_CAMBIO>();
        }
    
        public int ID { get; set; }
        public string DESCRIPCION { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
        /// <summary>
        /// DIAS is a nullable int, so a payment type may have no day count. Any arithmetic on it
        /// must first check HasValue.
        /// </summary>
        public Nullable<int> DIAS { get; set; }
    
        public virtual ICollection<PRESTAMO_CONFIG> PRESTAMO_CONFIG { get; set; }
        public virtual ICollection<PERIODO> PERIODO { get; set; }
        public virtual ICollection<PERSONA> PERSONA { get; set; }
        public virtual ICollection<ACC_CAMBIO> ACC_CAMBIO { get; set; }
    }
}
