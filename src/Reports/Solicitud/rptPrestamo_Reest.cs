using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Solicitud
{
    public class rptPrestamo_Reest : XtraReport
    {
        public rptPrestamo_Reest()
        {
            DisplayName = "Préstamos a reestructurar";
            Parameters.Add(new Parameter { Name = "pSocio", Description = "Socio", Type = typeof(int) });
        }
    }
}
