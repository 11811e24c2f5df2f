using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Solicitud
{
    public class rptFormatSolicitudPrestamo : XtraReport
    {
        public rptFormatSolicitudPrestamo()
        {
            DisplayName = "Solicitud de préstamo";
        }
    }
}
