using System.Collections;
using QuadeVan.Models;

namespace QuadeVan.Reports.Ahorro
{
    /// <summary>The savings-quota change form: its signers from spPersonal (the board).</summary>
    public class rptFormatCambioCuotaConsejo : Reporte
    {
        public rptFormatCambioCuotaConsejo()
        {
            DisplayName = "Cambio de cuota de ahorro (Consejo)";
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            return Firmas(db, false);
        }
    }
}
