using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Planilla
{
    public class rpt_Planilla_Caja : XtraReport
    {
        public rpt_Planilla_Caja()
        {
            DisplayName = "Planilla de caja";
            Parameters.Add(new Parameter { Name = "pPeriodoInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pPeriodoFin", Description = "Período final", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
        }
    }
}
