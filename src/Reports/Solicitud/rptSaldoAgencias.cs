using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Solicitud
{
    public class rptSaldoAgencias : XtraReport
    {
        public rptSaldoAgencias()
        {
            DisplayName = "Saldos por agencia";
            Parameters.Add(new Parameter { Name = "pInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pFin", Description = "Período final", Type = typeof(string) });
        }
    }
}
