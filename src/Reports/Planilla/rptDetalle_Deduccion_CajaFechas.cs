using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Planilla
{
    public class rptDetalle_Deduccion_CajaFechas : XtraReport
    {
        public rptDetalle_Deduccion_CajaFechas()
        {
            DisplayName = "Detalle de deducciones de caja rápida";
        }
    }
}
