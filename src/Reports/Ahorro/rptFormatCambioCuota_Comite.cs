using System.Collections;
using QuadeVan.Models;

namespace QuadeVan.Reports.Ahorro
{
    /// <summary>The savings-quota change form: its signers from spPersonal (the credit committee).</summary>
    public class rptFormatCambioCuota_Comite : Reporte
    {
        public rptFormatCambioCuota_Comite()
        {
            DisplayName = "Cambio de cuota de ahorro (Comité)";
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            return Firmas(db, true);
        }
    }
}
