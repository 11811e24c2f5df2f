using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Cierre
{
    public class rptBonoEducativo : XtraReport
    {
        public rptBonoEducativo()
        {
            DisplayName = "Bono educativo";
        }
    }
}
