using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Models
{
    public class rptCambioCuota : XtraReport
    {
        public rptCambioCuota()
        {
            DisplayName = "Cambios de cuota";
            Parameters.Add(new Parameter { Name = "pPeriodo", Description = "Id del período", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
            Parameters.Add(new Parameter { Name = "descPeriodo", Description = "Período", Type = typeof(string) });
        }
    }
}
