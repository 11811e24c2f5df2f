using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Formalizar
{
    public class rptPagare : XtraReport
    {
        public rptPagare()
        {
            DisplayName = "Pagaré";
            Parameters.Add(new Parameter { Name = "pNoPrestamo", Description = "Número de préstamo", Type = typeof(int) });
        }
    }
}
