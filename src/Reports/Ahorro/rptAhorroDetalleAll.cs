using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Ahorro
{
    public class rptAhorroDetalleAll : XtraReport
    {
        public rptAhorroDetalleAll()
        {
            DisplayName = "Detalle de ahorro completo";
            Parameters.Add(new Parameter { Name = "pAhorro", Description = "Cuenta de ahorro", Type = typeof(int) });
        }
    }
}
