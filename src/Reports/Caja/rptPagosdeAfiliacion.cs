using DevExpress.XtraReports.UI;

namespace QuadeVan.Models
{
    public class rptPagosdeAfiliacion : XtraReport
    {
        public rptPagosdeAfiliacion()
        {
            DisplayName = "Pagos de afiliación";
        }
    }
}
