using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Ahorro
{
    public class rptRetiroAhorro : XtraReport
    {
        public rptRetiroAhorro()
        {
            DisplayName = "Retiros de ahorro";
        }
    }
}
