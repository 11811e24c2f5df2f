using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Ahorro
{
    public class rptAsociadosSaldosAhorro : XtraReport
    {
        public rptAsociadosSaldosAhorro()
        {
            DisplayName = "Saldos de ahorro de asociados";
        }
    }
}
