using DevExpress.XtraReports.UI;

namespace QuadeVan.Reports.Formalizar
{
    public class rptFormatDoctoLegal : XtraReport
    {
        public rptFormatDoctoLegal()
        {
            DisplayName = "Elaboración de documento legal";
        }
    }
}
