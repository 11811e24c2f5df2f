using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Models
{
    public class rptDetalleSolicitudPrestamo : XtraReport
    {
        public rptDetalleSolicitudPrestamo()
        {
            DisplayName = "Detalle de solicitudes de préstamo";
            Parameters.Add(new Parameter { Name = "pInicio", Description = "Id del período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pFin", Description = "Id del período final", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "descInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "descFin", Description = "Período final", Type = typeof(string) });
        }
    }
}
