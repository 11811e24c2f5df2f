namespace QuadeVan.Reports.Caja
{
    /// <summary>The second print format of rptComprobanteCajaRapida1: the same rows.</summary>
    public class rptComprobanteCajaRapida2 : rptComprobanteCajaRapida1
    {
        public rptComprobanteCajaRapida2()
        {
            DisplayName = "Comprobante de caja rápida (formato 2)";
        }
    }
}
