using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Ahorro
{
    public class rptFormatAplicacionAhorro_Consejo : XtraReport
    {
        public rptFormatAplicacionAhorro_Consejo()
        {
            DisplayName = "Aplicación de ahorro (Consejo)";
        }
    }
}
