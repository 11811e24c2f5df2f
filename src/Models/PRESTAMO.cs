/*
 * Row for a SOCIO with an optional SOLICITUD and FIADOR, three dates, MONTO, PLAZO, rates and
 * TOTAL, and the string flags DESEMBOLSO, CAMBIO_FIADOR, REESTRUCTURACION and RETIRO. It has seven
 * single references and two collections that the constructor starts empty.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class PRESTAMO
    {
        public PRESTAMO()
        {
            // The string DESEMBOLSO and the collection DESEMBOLSO1 are different members, and the
            // constructor fills only the collection, with an empty set.
            this.DESEMBOLSO1 = new HashSet<DESEMBOLSO>();
            this.PRESTAMO_DETALLE = new HashSet<PRESTAMO_DETALLE>();
        }
    
        public int ID { get; set; }
        public Nullable<int> SOLICITUD { get; set; }
        public int SOCIO { get; set; }
        public Nullable<int> FIADOR { get; set; }
        public int TIPO_PRESTAMO { get; set; }
        /// <summary>
        /// All three dates are required, and the class does not check FECHA_INICIO against
        /// FECHA_FIN or relate them to PLAZO.
        /// </summary>
        public System.DateTime FECHA_INICIO { get; set; }
        public System.DateTime FECHA_FIN { get; set; }
        public System.DateTime FECHA_PAGO { get; set; }
        public decimal MONTO { get; set; }
        public int PLAZO { get; set; }
        public int MONEDA { get; set; }
        public string RAZON { get; set; }
        public int REFERENCIA { get; set; }
        public int ESTADO { get; set; }
        /// <summary>
        /// INTERES_PRINCIPAL, TASA_INTERES and TOTAL are stored as given and nothing here derives
        /// TOTAL, so the writer keeps it consistent: for example, 1000 + 120 = 1120.
        /// </summary>
        public decimal INTERES_PRINCIPAL { get; set; }
        public decimal TASA_INTERES { get; set; }
        public decimal TOTAL { get; set; }
        public string DESEMBOLSO { get; set; }
        public int TIPO_PAGO { get; set; }
        public string PERIODO { get; set; }
        public Nullable<int> TIPO_DEDUCCION { get; set; }
        public string CAMBIO_FIADOR { get; set; }
        public string REESTRUCTURACION { get; set; }
        public string RETIRO { get; set; }
        /// <summary>
        /// PRESTAMO_OLD is a nullable int with no matching reference, so null is different from 0.
        /// </summary>
        public Nullable<int> PRESTAMO_OLD { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        /// <summary>
        /// These references are set independently of the int fields ESTADO, SOCIO, SOLICITUD,
        /// REFERENCIA, TIPO_DEDUCCION, MONEDA and TIPO_PRESTAMO.
        /// </summary>
        public virtual ESTADO_PRESTAMO ESTADO_PRESTAMO { get; set; }
        public virtual PERSONA PERSONA1 { get; set; }
        public virtual PRESTAMO_SOLICITUD PRESTAMO_SOLICITUD { get; set; }
        public virtual REFERENCIA_PRESTAMO REFERENCIA_PRESTAMO { get; set; }
        public virtual TIPO_DEDUCCION TIPO_DEDUCCION1 { get; set; }
        public virtual TIPO_MONEDA TIPO_MONEDA { get; set; }
        public virtual TIPO_PRESTAMO TIPO_PRESTAMO1 { get; set; }
        public virtual ICollection<DESEMBOLSO> DESEMBOLSO1 { get; set; }
        public virtual ICollection<PRESTAMO_DETALLE> PRESTAMO_DETALLE { get; set; }
    }
}
