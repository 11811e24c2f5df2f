/*
 * Line for a SOCIO under ANO_FISCAL and TIPO with DIAS_ACTIVO. For each of AHORROS, APORTACIONES
 * and INTERES it has a base, a PORCENT_ value and a RECIBIR_ value, followed by BONO,
 * BONO_PROPORCIONAL, SOBRANTE and a COMPLETO string.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class CIERRE_DETALLE
    {
        public int LINEA { get; set; }
        public int ANO_FISCAL { get; set; }
        public string TIPO { get; set; }
        public int SOCIO { get; set; }
        public int DIAS_ACTIVO { get; set; }
        public decimal PORCENT_BONO { get; set; }
        public decimal AHORROS { get; set; }
        public decimal PORCENT_AHORRO { get; set; }
        /// <summary>
        /// These are stored values and no property computes RECIBIR_ from its base and percentage,
        /// so the writer keeps them consistent.
        /// </summary>
        public decimal RECIBIR_AHORROS { get; set; }
        public decimal APORTACIONES { get; set; }
        public decimal PORCENT_APORT { get; set; }
        public decimal RECIBIR_APORT { get; set; }
        public decimal INTERES { get; set; }
        public decimal PORCENT_INTERES { get; set; }
        public decimal RECIBIR_INTERES { get; set; }
        public decimal BONO { get; set; }
        public decimal BONO_PROPORCIONAL { get; set; }
        public decimal SOBRANTE { get; set; }
        public string COMPLETO { get; set; }
    }
}
