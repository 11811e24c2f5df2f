/*
 * Row shape of the spAplicacionPlanilla procedure result. CUOTA, INTERES and SALDO_PRINCIPAL may
 * come back null, so readers must handle missing amounts.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spAplicacionPlanilla_Result
    {
        public string TIPO { get; set; }
        public int SOCIO { get; set; }
        public int LINEA { get; set; }
        public int APLICACION { get; set; }
        public int CANT_CUOTA { get; set; }
        public Nullable<decimal> CUOTA { get; set; }
        public Nullable<decimal> INTERES { get; set; }
        public Nullable<decimal> SALDO_PRINCIPAL { get; set; }
        public int ANIO { get; set; }
    }
}
