using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Ahorro
{
    public class rptFormatCambioCuotaConsejo : XtraReport
    {
        public rptFormatCambioCuotaConsejo()
        {
            DisplayName = "Cambio de cuota de ahorro (Consejo)";
        }
    }
}
