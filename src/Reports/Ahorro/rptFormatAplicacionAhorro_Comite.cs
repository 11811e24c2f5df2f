using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Ahorro
{
    public class rptFormatAplicacionAhorro_Comite : XtraReport
    {
        public rptFormatAplicacionAhorro_Comite()
        {
            DisplayName = "Aplicación de ahorro (Comité)";
        }
    }
}
