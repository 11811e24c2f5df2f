using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Ahorro
{
    public class rptAhorroDetalle : XtraReport
    {
        public rptAhorroDetalle()
        {
            DisplayName = "Detalle de ahorro";
            Parameters.Add(new Parameter { Name = "pAhorro", Description = "Cuenta de ahorro", Type = typeof(int) });
        }
    }
}
