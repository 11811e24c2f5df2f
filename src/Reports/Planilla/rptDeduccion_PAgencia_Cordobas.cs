using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Planilla
{
    public class rptDeduccion_PAgencia_Cordobas : XtraReport
    {
        public rptDeduccion_PAgencia_Cordobas()
        {
            DisplayName = "Deducciones por agencia en córdobas";
            Parameters.Add(new Parameter { Name = "pPeriodo", Description = "Período", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
        }
    }
}
