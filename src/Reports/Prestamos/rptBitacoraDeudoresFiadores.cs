using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Models
{
    public class rptBitacoraDeudoresFiadores : XtraReport
    {
        public rptBitacoraDeudoresFiadores()
        {
            DisplayName = "Bitácora de deudores y fiadores";
            Parameters.Add(new Parameter { Name = "pInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pFin", Description = "Período final", Type = typeof(string) });
        }
    }
}
