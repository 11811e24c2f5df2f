using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Caja
{
    public class rptComprobanteRecuperacion : XtraReport
    {
        public rptComprobanteRecuperacion()
        {
            DisplayName = "Comprobante de recuperación";
            Parameters.Add(new Parameter { Name = "pComprobante", Description = "Comprobante", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pConsecutivo", Description = "Consecutivo", Type = typeof(string) });
        }
    }
}
