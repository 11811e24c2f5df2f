/*
 * Lists the loans whose FECHA_INICIO lies between the dates that Desde and Hasta derive from the
 * two period parameters. The list is ordered by that date, and each loan carries the member's name
 * and the description of its loan type.
 */
using System;
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Solicitud
{
    /// <summary>The loans placed (begun) from period text parameter 0 to period text parameter 1 ("NN/YYYY").</summary>
    public class rptColocacionPrestamos : Reporte
    {
        public rptColocacionPrestamos()
        {
            DisplayName = "Colocación de préstamos";
            Parameters.Add(new Parameter { Name = "pInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pFin", Description = "Período final", Type = typeof(string) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            DateTime? desde = Desde(db, Texto(0)), hasta = Hasta(db, Texto(1));
            var socios = Socios(db);
            var tipos = db.TIPO_PRESTAMO.ToDictionary(t => t.ID, t => t.DESCRIPCION);
            // If either bound is null, no row passes the filter, so an unset period gives an empty
            // list. The filter runs in the database; sorting and the Nombre and tipos lookups run
            // in memory after ToList. A loan whose TIPO_PRESTAMO has no row in the tipos
            // dictionary throws KeyNotFoundException.
            return db.PRESTAMO.Where(p => p.FECHA_INICIO >= desde && p.FECHA_INICIO <= hasta).ToList().OrderBy(p => p.FECHA_INICIO)
                .Select(p => new { PRESTAMO = p.ID, p.FECHA_INICIO, p.SOCIO, NOMBRES = Nombre(socios, p.SOCIO), TIPO_PRESTAMO = tipos[p.TIPO_PRESTAMO], p.MONTO, p.PLAZO, p.TASA_INTERES }).ToList();
        }
    }
}
