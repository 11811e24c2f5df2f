using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Models
{
    public class rptEstadoCuenta_C : XtraReport
    {
        public rptEstadoCuenta_C()
        {
            DisplayName = "Estado de cuenta catorcenal";
            Parameters.Add(new Parameter { Name = "periodo", Description = "Período actualizado", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pPeriodoInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pPeriodoFin", Description = "Período final", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pSocio", Description = "Socio", Type = typeof(int) });
        }
    }
}
