using System.Collections;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Formalizar
{
    /// <summary>The legal document of the loan asked on the page (none until it is given): the loan, its member and guarantor, and the lawyer from spPersonal (see DatosPrestamo).</summary>
    public class rptFormatDoctoLegal : Reporte
    {
        public rptFormatDoctoLegal()
        {
            DisplayName = "Elaboración de documento legal";
            Parameters.Add(new Parameter { Name = "pNoPrestamo", Description = "Número de préstamo", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            return DatosPrestamo(db, Numero(0));
        }
    }
}
