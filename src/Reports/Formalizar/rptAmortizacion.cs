/*
 * Returns the instalment rows of the loan numbered in parameter 0 through the inherited
 * Amortizacion helper, the same one rptComprobanteCajaRapida1 uses.
 */
using System.Collections;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Formalizar
{
    /// <summary>The instalments of loan parameter 0 (PRESTAMO.ID).</summary>
    public class rptAmortizacion : Reporte
    {
        public rptAmortizacion()
        {
            DisplayName = "Tabla de amortización";
            Parameters.Add(new Parameter { Name = "pNoPrestamo", Description = "Número de préstamo", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            return Amortizacion(db, Numero(0));
        }
    }
}
