using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Formalizar
{
    public class rptAmortizacion : XtraReport
    {
        public rptAmortizacion()
        {
            DisplayName = "Tabla de amortización";
            Parameters.Add(new Parameter { Name = "pNoPrestamo", Description = "Número de préstamo", Type = typeof(int) });
        }
    }
}
