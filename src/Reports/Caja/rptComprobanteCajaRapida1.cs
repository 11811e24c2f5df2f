using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Caja
{
    public class rptComprobanteCajaRapida1 : XtraReport
    {
        public rptComprobanteCajaRapida1()
        {
            DisplayName = "Comprobante de caja rápida";
            Parameters.Add(new Parameter { Name = "pComprobante", Description = "Comprobante", Type = typeof(int) });
        }
    }
}
