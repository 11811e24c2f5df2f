/*
 * Row keyed by a string ID with a CONSECUTIVO, a required TIPO_CAMBIO and separate CORDOBA and
 * DOLAR amounts. It also has deposit and reception dates, an ANULADA string flag with its user and
 * date, and the optional NOMBRE_FALLECIDO, PARENTESCO and FECHA_OCURRENCIA fields.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class CAJA
    {
        public string ID { get; set; }
        public string CONSECUTIVO { get; set; }
        public int TRANSACCION { get; set; }
        public int FONDO { get; set; }
        /// <summary>
        /// TIPO_CAMBIO, CORDOBA and DOLAR are all required decimals, and nothing here derives one
        /// amount from another, so the writer sets each one.
        /// </summary>
        public decimal TIPO_CAMBIO { get; set; }
        /// <summary>
        /// SOCIO is nullable, so a row need not name a PERSONA, and the PERSONA reference is set
        /// independently.
        /// </summary>
        public Nullable<int> SOCIO { get; set; }
        public decimal CORDOBA { get; set; }
        public decimal DOLAR { get; set; }
        public string NUMERO_DEPOSITO { get; set; }
        public Nullable<System.DateTime> FECHA_DEPOSITO { get; set; }
        public Nullable<System.DateTime> FECHA_RECEPCION { get; set; }
        public System.DateTime FECHA_TRANSACCION { get; set; }
        public string CONCEPTO { get; set; }
        /// <summary>
        /// ANULADA is a string and FECHA_ANULACION is nullable, and the class does not link the
        /// two.
        /// </summary>
        public string ANULADA { get; set; }
        public string USUARIO_ANULACION { get; set; }
        public Nullable<System.DateTime> FECHA_ANULACION { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
        public string NOMBRE_FALLECIDO { get; set; }
        public Nullable<int> PARENTESCO { get; set; }
        public Nullable<System.DateTime> FECHA_OCURRENCIA { get; set; }
        public string TIPO { get; set; }
        public Nullable<int> TIPO_PAGO { get; set; }
    
        public virtual PERSONA PERSONA { get; set; }
        public virtual TIPO_FONDO TIPO_FONDO { get; set; }
        public virtual TRANSACCION_CAJA TRANSACCION_CAJA { get; set; }
    }
}
