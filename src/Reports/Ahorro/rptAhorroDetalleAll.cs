namespace QuadeVan.Reports.Ahorro
{
    /// <summary>The same movements as rptAhorroDetalle, for the account the controller finds by member.</summary>
    public class rptAhorroDetalleAll : rptAhorroDetalle
    {
        public rptAhorroDetalleAll()
        {
            DisplayName = "Detalle de ahorro completo";
        }
    }
}
