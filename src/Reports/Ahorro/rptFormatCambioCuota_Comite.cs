using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Ahorro
{
    public class rptFormatCambioCuota_Comite : XtraReport
    {
        public rptFormatCambioCuota_Comite()
        {
            DisplayName = "Cambio de cuota de ahorro (Comité)";
        }
    }
}
