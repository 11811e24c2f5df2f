using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Planilla
{
    public class rptPlanilladeduccionAgencia : XtraReport
    {
        public rptPlanilladeduccionAgencia()
        {
            DisplayName = "Planilla de deducciones por agencia";
            Parameters.Add(new Parameter { Name = "pPeriodoInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pPeriodoFin", Description = "Período final", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
            Parameters.Add(new Parameter { Name = "pAgencia", Description = "Agencia", Type = typeof(int) });
        }
    }
}
