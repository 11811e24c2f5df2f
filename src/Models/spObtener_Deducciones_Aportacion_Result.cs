/*
 * Holds one row of a contribution deduction line: member, line number, date, installment, amount,
 * period, deduction type, year and a string paid flag. It has only settable properties.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spObtener_Deducciones_Aportacion_Result
    {
        public int APORTACION { get; set; }
        public int SOCIO { get; set; }
        public int LINEA { get; set; }
        public System.DateTime FECHA_TRANSACCION { get; set; }
        public int CUOTA { get; set; }
        public decimal MONTO { get; set; }
        public string PERIODO { get; set; }
        public int TIPO_DEDUCCION { get; set; }
        public int ANIO { get; set; }
        public string PAGADO { get; set; }
    }
}
