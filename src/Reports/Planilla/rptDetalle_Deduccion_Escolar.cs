using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Planilla
{
    public class rptDetalle_Deduccion_Escolar : XtraReport
    {
        public rptDetalle_Deduccion_Escolar()
        {
            DisplayName = "Detalle de deducciones escolares";
            Parameters.Add(new Parameter { Name = "pPeriodo", Description = "Período", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
        }
    }
}
