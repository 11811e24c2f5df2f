/*
 * Holds one flat row joining an approval record to the loan request it concerns, with the member,
 * guarantor, loan type, currency and reference details copied in as plain columns. It has only
 * settable properties and no logic. Any agreement between its fields, such as counts matching
 * votes, depends entirely on whatever fills the row.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class SP_LISTADO_APROBACION_PRESTAMO_SOLICITUD_Result
    {
        public int ID_APROBACION { get; set; }
        public Nullable<System.DateTime> FECHA_REVISION { get; set; }
        public Nullable<System.DateTime> FECHA_APROBACION { get; set; }
        public Nullable<decimal> MONTO_APROBADO { get; set; }
        public string OBSERVACION { get; set; }
        /// <summary>
        /// Approver slots 1 to 5 repeat the same three fields: a name, a nullable vote and a
        /// nullable date. Nothing here ties a slot's vote to its date, so either can be null while
        /// the other is set.
        /// </summary>
        public string USUARIO_APRUEBA1 { get; set; }
        public Nullable<bool> APROBACION_USUARIO1 { get; set; }
        public Nullable<System.DateTime> FECHA_APROBACION_USUARIO1 { get; set; }
        public string USUARIO_APRUEBA2 { get; set; }
        public Nullable<bool> APROBACION_USUARIO2 { get; set; }
        public Nullable<System.DateTime> FECHA_APROBACION_USUARIO2 { get; set; }
        public string USUARIO_APRUEBA3 { get; set; }
        public Nullable<bool> APROBACION_USUARIO3 { get; set; }
        public Nullable<System.DateTime> FECHA_APROBACION_USUARIO3 { get; set; }
        public string USUARIO_APRUEBA4 { get; set; }
        public Nullable<bool> APROBACION_USUARIO4 { get; set; }
        public Nullable<System.DateTime> FECHA_APROBACION_USUARIO4 { get; set; }
        public string USUARIO_APRUEBA5 { get; set; }
        public Nullable<bool> APROBACION_USUARIO5 { get; set; }
        public Nullable<System.DateTime> FECHA_APROBACION_USUARIO5 { get; set; }
        /// <summary>
        /// These three counts are plain ints that default to 0 when never set. No member computes
        /// them from the five approver slots, so they can disagree with the non-null votes above.
        /// </summary>
        public int CANTIDAD_VOTO { get; set; }
        public int CANTIDAD_APROBADO { get; set; }
        public int CANTIDAD_RECHAZADO { get; set; }
        public bool ACTIVO_APROBACION { get; set; }
        public string FUENTE { get; set; }
        public int ID_PRESTAMO_SOLICITUD { get; set; }
        public System.DateTime FECHA_SOLICITUD { get; set; }
        public decimal MONTO_SOLICITUD { get; set; }
        /// <summary>
        /// PLAZO is a decimal rather than an int, so a term with a fractional part can be stored
        /// without rounding.
        /// </summary>
        public decimal PLAZO { get; set; }
        public string RAZON { get; set; }
        /// <summary>
        /// ESTADO_APROBACION is a bare numeric code. Its readable text travels separately in
        /// ESTADO_PRESTAMO_DESCRIPCION, and nothing here maps one to the other.
        /// </summary>
        public int ESTADO_APROBACION { get; set; }
        public string ESTADO_PRESTAMO_DESCRIPCION { get; set; }
        public int ID_SOCIO { get; set; }
        public string SOCIO_CEDULA { get; set; }
        public string SOCIO_NO_EMPLEADO { get; set; }
        public string SOCIO_NOMBRES { get; set; }
        public int ID_FIADOR { get; set; }
        public string FIADOR_CEDULA { get; set; }
        public string FIADOR_NO_EMPLEADO { get; set; }
        public string FIADOR_NOMBRES { get; set; }
        public int ID_TIPO_PRESTAMO { get; set; }
        public string TIPO_PRESTAMO { get; set; }
        public int ID_TIPO_MONEDA { get; set; }
        public string MONEDA { get; set; }
        public int ID_REFERENCIA { get; set; }
        public string REFERENCIA_PRESTAMO { get; set; }
    }
}
