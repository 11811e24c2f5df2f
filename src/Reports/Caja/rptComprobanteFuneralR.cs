/*
 * Funeral-aid withdrawal receipt report that declares only its title and its receipt ID and
 * consecutive text parameters. The inherited ReporteComprobante builds the rows.
 */
using DevExpress.XtraReports.Parameters;

namespace QuadeVan.Reports.Caja
{
    /// <summary>The cash receipt and its lines (see ReporteComprobante).</summary>
    public class rptComprobanteFuneralR : ReporteComprobante
    {
        public rptComprobanteFuneralR()
        {
            DisplayName = "Comprobante de retiro de ayuda funeral";
            Parameters.Add(new Parameter { Name = "pComprobante", Description = "Comprobante", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pConsecutivo", Description = "Consecutivo", Type = typeof(string) });
        }
    }
}
