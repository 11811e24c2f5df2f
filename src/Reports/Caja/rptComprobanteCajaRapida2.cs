using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Caja
{
    public class rptComprobanteCajaRapida2 : XtraReport
    {
        public rptComprobanteCajaRapida2()
        {
            DisplayName = "Comprobante de caja rápida (formato 2)";
            Parameters.Add(new Parameter { Name = "pComprobante", Description = "Comprobante", Type = typeof(int) });
        }
    }
}
