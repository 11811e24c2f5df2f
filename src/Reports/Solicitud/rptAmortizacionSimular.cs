/*
 * Lists the instalments of one simulated loan from PRESTAMO_DETALLE_TEMP in instalment order,
 * reading none of the real loan tables.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Solicitud
{
    /// <summary>The simulated schedule of PRESTAMO_TEMP parameter 0.</summary>
    public class rptAmortizacionSimular : Reporte
    {
        public rptAmortizacionSimular()
        {
            DisplayName = "Amortización simulada";
            Parameters.Add(new Parameter { Name = "pNoPrestamo", Description = "Número de análisis", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            int? temp = Numero(0);
            // The analysis number is compared with the PRESTAMO column of the temporary table, and
            // sorting by CANT_CUOTA happens in memory after ToList.
            return db.PRESTAMO_DETALLE_TEMP.Where(d => d.PRESTAMO == temp).ToList().OrderBy(d => d.CANT_CUOTA)
                .Select(d => new { d.PRESTAMO, d.CANT_CUOTA, d.FECHA, d.CUOTA, d.AMORTIZACION, d.INTERES, d.SALDO_PRINCIPAL }).ToList();
        }
    }
}
