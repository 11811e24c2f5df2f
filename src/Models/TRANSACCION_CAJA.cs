/*
 * Describes a cash-transaction type row tied to one fund, with audit fields. The constructor
 * starts its ARQUEO and CAJA collections as empty sets.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class TRANSACCION_CAJA
    {
        public TRANSACCION_CAJA()
        {
            this.ARQUEO = new HashSet<ARQUEO>();
            this.CAJA = new HashSet<CAJA>();
        }
    
        /// <summary>
        /// The key is named ID_TRANSACCION_CAJA, not ID as in the sibling lookup types. Code that
        /// assumes a uniform ID property will not find it here.
        /// </summary>
        public int ID_TRANSACCION_CAJA { get; set; }
        public string DESCRIPCION { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
        /// <summary>
        /// FONDO is the fund id as an int alongside the TIPO_FONDO reference. Nothing here keeps
        /// the two in step.
        /// </summary>
        public int FONDO { get; set; }
    
        public virtual ICollection<ARQUEO> ARQUEO { get; set; }
        public virtual TIPO_FONDO TIPO_FONDO { get; set; }
        public virtual ICollection<CAJA> CAJA { get; set; }
    }
}
