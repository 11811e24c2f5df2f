using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Planilla
{
    public class rpt_Planilla_Consolidad_Cordoba : XtraReport
    {
        public rpt_Planilla_Consolidad_Cordoba()
        {
            DisplayName = "Planilla consolidada en córdobas";
            Parameters.Add(new Parameter { Name = "pPeriodo", Description = "Período", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
        }
    }
}
