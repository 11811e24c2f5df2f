/*
 * Describes a fund row with a fixed amount, a currency, two optional balances and audit fields. It
 * links to one currency and starts its cash-transaction and CAJA collections as empty sets in the
 * constructor.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class TIPO_FONDO
    {
        public TIPO_FONDO()
        {
            this.TRANSACCION_CAJA = new HashSet<TRANSACCION_CAJA>();
            this.CAJA = new HashSet<CAJA>();
        }
    
        public int ID { get; set; }
        public string DESCRIPCION { get; set; }
        /// <summary>
        /// MONTO is required, but both balances are nullable. No code here derives SALDO_RESTANTE
        /// or SALDO_ACTUAL from MONTO, so whatever writes this row must keep all three consistent.
        /// </summary>
        public decimal MONTO { get; set; }
        /// <summary>
        /// The currency is stored twice, as this int id and as the TIPO_MONEDA reference. Changing
        /// only one can leave them disagreeing.
        /// </summary>
        public int MONEDA { get; set; }
        public Nullable<decimal> SALDO_RESTANTE { get; set; }
        public Nullable<decimal> SALDO_ACTUAL { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        public virtual TIPO_MONEDA TIPO_MONEDA { get; set; }
        public virtual ICollection<TRANSACCION_CAJA> TRANSACCION_CAJA { get; set; }
        public virtual ICollection<CAJA> CAJA { get; set; }
    }
}
