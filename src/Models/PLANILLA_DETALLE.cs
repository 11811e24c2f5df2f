/*
 * Line per PERIODO, TIPO_PAGO and LINEA for a SOCIO, with required decimals for CUOTA_AHORRO,
 * APORTACION, three principal, interest and total groups, two AYUDA_ columns, plus MONEDA and
 * TIPO_CAMBIO.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class PLANILLA_DETALLE
    {
        public string PERIODO { get; set; }
        public int TIPO_PAGO { get; set; }
        public int LINEA { get; set; }
        public int SOCIO { get; set; }
        public int NoChk { get; set; }
        public decimal CUOTA_AHORRO { get; set; }
        public decimal APORTACION { get; set; }
        public decimal PRINCIPAL_REGULAR { get; set; }
        public decimal INTERES_REGULAR { get; set; }
        /// <summary>
        /// Each TOTAL_ is stored rather than computed, so keeping it equal to PRINCIPAL_ plus
        /// INTERES_ is left to the writer: for example, 400 + 35 = 435.
        /// </summary>
        public decimal TOTAL_REGULAR { get; set; }
        public decimal PRINCIPAL_CAJA { get; set; }
        public decimal INTERES_CAJA { get; set; }
        public decimal TOTAL_CAJA { get; set; }
        public decimal PRINCIPAL_ESCOLAR { get; set; }
        public decimal INTERES_ESCOLAR { get; set; }
        public decimal TOTAL_ESCOLAR { get; set; }
        public decimal AYUDA_FUNERAL { get; set; }
        public decimal AYUDA_VOLUNTARIA { get; set; }
        public int MONEDA { get; set; }
        public decimal TIPO_CAMBIO { get; set; }
    }
}
