using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Ayuda_Funeral
{
    public class rptFormatAyudaFuneralEntrega : XtraReport
    {
        public rptFormatAyudaFuneralEntrega()
        {
            DisplayName = "Entrega de ayuda funeral";
            Parameters.Add(new Parameter { Name = "pComprobante", Description = "Comprobante", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pConsecutivo", Description = "Consecutivo", Type = typeof(string) });
        }
    }
}
