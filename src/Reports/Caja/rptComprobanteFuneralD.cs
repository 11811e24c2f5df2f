using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Caja
{
    public class rptComprobanteFuneralD : XtraReport
    {
        public rptComprobanteFuneralD()
        {
            DisplayName = "Comprobante de depósito de ayuda funeral";
            Parameters.Add(new Parameter { Name = "pComprobante", Description = "Comprobante", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pConsecutivo", Description = "Consecutivo", Type = typeof(string) });
        }
    }
}
