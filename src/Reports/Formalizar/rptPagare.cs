using System.Collections;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Formalizar
{
    /// <summary>The promissory note of loan parameter 0: the loan, its member and guarantor.</summary>
    public class rptPagare : Reporte
    {
        public rptPagare()
        {
            DisplayName = "Pagaré";
            Parameters.Add(new Parameter { Name = "pNoPrestamo", Description = "Número de préstamo", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            return DatosPrestamo(db, Numero(0));
        }
    }
}
