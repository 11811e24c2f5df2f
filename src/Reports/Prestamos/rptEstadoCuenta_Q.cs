using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Models
{
    public class rptEstadoCuenta_Q : XtraReport
    {
        public rptEstadoCuenta_Q()
        {
            DisplayName = "Estado de cuenta quincenal";
            Parameters.Add(new Parameter { Name = "periodo", Description = "Período actualizado", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pPeriodoInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pPeriodoFin", Description = "Período final", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pSocio", Description = "Socio", Type = typeof(int) });
        }
    }
}
