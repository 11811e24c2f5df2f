using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Solicitud
{
    public class rptAmortizacionSimular : XtraReport
    {
        public rptAmortizacionSimular()
        {
            DisplayName = "Amortización simulada";
            Parameters.Add(new Parameter { Name = "pNoPrestamo", Description = "Número de análisis", Type = typeof(int) });
        }
    }
}
