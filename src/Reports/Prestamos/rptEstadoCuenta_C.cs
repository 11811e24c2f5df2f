/*
 * Fixes the account statement to pay type 1 and declares its four parameters in the order the base
 * class reads them by position.
 */
using DevExpress.XtraReports.Parameters;
using QuadeVan.Reports;

namespace QuadeVan.Models
{
    /// <summary>The account statements of pay type 1 (see ReporteEstadoCuenta).</summary>
    public class rptEstadoCuenta_C : ReporteEstadoCuenta
    {
        public rptEstadoCuenta_C()
        {
            DisplayName = "Estado de cuenta catorcenal";
            Parameters.Add(new Parameter { Name = "periodo", Description = "Período actualizado", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pPeriodoInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pPeriodoFin", Description = "Período final", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pSocio", Description = "Socio", Type = typeof(int) });
            // The base class looks this ID up in TIPO_PAGO and matches statements by the
            // description it finds.
            TipoPago = 1;
        }
    }
}
