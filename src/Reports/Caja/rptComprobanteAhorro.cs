/*
 * Savings receipt report that sets only its title and its two text parameters, the receipt ID and
 * the consecutive. The inherited ReporteComprobante supplies the rows.
 */
using DevExpress.XtraReports.Parameters;

namespace QuadeVan.Reports.Caja
{
    /// <summary>The cash receipt and its lines (see ReporteComprobante).</summary>
    public class rptComprobanteAhorro : ReporteComprobante
    {
        public rptComprobanteAhorro()
        {
            DisplayName = "Comprobante de ahorro";
            Parameters.Add(new Parameter { Name = "pComprobante", Description = "Comprobante", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pConsecutivo", Description = "Consecutivo", Type = typeof(string) });
        }
    }
}
