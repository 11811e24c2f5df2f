using System.Collections;
using QuadeVan.Models;

namespace QuadeVan.Reports.Ahorro
{
    /// <summary>The savings application form: its signers from spPersonal (the credit committee).</summary>
    public class rptFormatAplicacionAhorro_Comite : Reporte
    {
        public rptFormatAplicacionAhorro_Comite()
        {
            DisplayName = "Aplicación de ahorro (Comité)";
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            return Firmas(db, true);
        }
    }
}
