/*
 * Lists the loans that have a guarantor and began within a span of periods given as text, oldest
 * first, with the debtor's and guarantor's names looked up in PERSONA.
 */
using System;
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Reports;

namespace QuadeVan.Models
{
    /// <summary>The loans with a guarantor that began from period text parameter 0 to period text parameter 1 ("NN/YYYY"), with debtor and guarantor.</summary>
    public class rptBitacoraDeudoresFiadores : Reporte
    {
        public rptBitacoraDeudoresFiadores()
        {
            DisplayName = "Bitácora de deudores y fiadores";
            Parameters.Add(new Parameter { Name = "pInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pFin", Description = "Período final", Type = typeof(string) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            // Desde takes the earliest start among the periods matching the first text. Hasta
            // takes the last tick of the latest end matching the second, so a loan begun at any
            // hour of the final day is still inside.
            DateTime? desde = Desde(db, Texto(0)), hasta = Hasta(db, Texto(1));
            var socios = Socios(db);
            return db.PRESTAMO.Where(p => p.FIADOR != null && p.FECHA_INICIO >= desde && p.FECHA_INICIO <= hasta).ToList().OrderBy(p => p.FECHA_INICIO)
                .Select(p => new { PRESTAMO = p.ID, p.FECHA_INICIO, p.SOCIO, NOMBRES = Nombre(socios, p.SOCIO), p.FIADOR, NOMBRES_FIADOR = Nombre(socios, p.FIADOR), p.MONTO, p.ESTADO }).ToList();
        }
    }
}
