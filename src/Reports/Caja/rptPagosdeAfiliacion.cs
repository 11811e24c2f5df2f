/*
 * Passes both optional dates straight to the spPagosAfiliacion procedure and returns its rows.
 */
using System;
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Reports;

namespace QuadeVan.Models
{
    /// <summary>The affiliation payments (spPagosAfiliacion) between the dates asked on the page (all when unset).</summary>
    public class rptPagosdeAfiliacion : Reporte
    {
        public rptPagosdeAfiliacion()
        {
            DisplayName = "Pagos de afiliación";
            Parameters.Add(new Parameter { Name = "pDesde", Description = "Desde", Type = typeof(DateTime) });
            Parameters.Add(new Parameter { Name = "pHasta", Description = "Hasta", Type = typeof(DateTime) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            // ToList runs the procedure here, so the report gets a finished list instead of a
            // deferred query. An unset date is passed as null.
            return db.spPagosAfiliacion(Fecha(0), Fecha(1)).ToList();
        }
    }
}
