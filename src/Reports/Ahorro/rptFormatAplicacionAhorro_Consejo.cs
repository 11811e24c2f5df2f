using System.Collections;
using QuadeVan.Models;

namespace QuadeVan.Reports.Ahorro
{
    /// <summary>The savings application form: its signers from spPersonal (the board).</summary>
    public class rptFormatAplicacionAhorro_Consejo : Reporte
    {
        public rptFormatAplicacionAhorro_Consejo()
        {
            DisplayName = "Aplicación de ahorro (Consejo)";
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            return Firmas(db, false);
        }
    }
}
