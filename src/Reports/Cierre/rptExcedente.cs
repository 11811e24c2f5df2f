using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Cierre
{
    public class rptExcedente : XtraReport
    {
        public rptExcedente()
        {
            DisplayName = "Excedentes";
        }
    }
}
