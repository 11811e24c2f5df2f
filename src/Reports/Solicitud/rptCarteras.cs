/*
 * Summarises the loan portfolio per loan type over a span of periods given as text: amount placed,
 * principal recovered, and unpaid principal split into overdue and current. All loans and
 * instalments are read into memory once and each type scans them, so every type gets a row, with
 * zeros when it has no loans.
 */
using System;
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Solicitud
{
    /// <summary>The loan portfolio per loan type for period text parameter 0 to parameter 1: placed (loans begun), recovered (principal paid), and the unpaid principal of active loans, overdue (instalments due by the end) and current.</summary>
    public class rptCarteras : Reporte
    {
        public rptCarteras()
        {
            DisplayName = "Cartera de préstamos";
            Parameters.Add(new Parameter { Name = "pInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pFin", Description = "Período final", Type = typeof(string) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            DateTime? desde = Desde(db, Texto(0)), hasta = Hasta(db, Texto(1));
            // When either text names no period, the report gives no rows at all rather than a row
            // of zeros.
            if (desde == null || hasta == null) return new object[0];
            var prestamos = db.PRESTAMO.ToList();
            var cuotas = db.PRESTAMO_DETALLE.ToList();
            return db.TIPO_PRESTAMO.ToList().Select(t =>
            {
                var ids = prestamos.Where(p => p.TIPO_PRESTAMO == t.ID).Select(p => p.ID).ToList();
                var activas = cuotas.Where(d => d.PAGADA == "N" && prestamos.Any(p => p.ID == d.PRESTAMO && p.TIPO_PRESTAMO == t.ID && p.ESTADO == 6)).ToList();
                // Overdue is the unpaid principal due on or before the end of the span, with no
                // lower bound, and current is the rest. For example, unpaid 300 with 100 due by
                // then gives MORA 100, VIGENTE 200 and SALDO 300.
                var mora = activas.Where(d => d.FECHA <= hasta).Sum(d => d.AMORTIZACION);
                return new
                {
                    TIPO_PRESTAMO = t.DESCRIPCION,
                    COLOCACION = prestamos.Where(p => p.TIPO_PRESTAMO == t.ID && p.FECHA_INICIO >= desde && p.FECHA_INICIO <= hasta).Sum(p => p.MONTO),
                    RECUPERACION = cuotas.Where(d => ids.Contains(d.PRESTAMO) && d.PAGADA == "S" && d.FECHA_PAGO >= desde && d.FECHA_PAGO <= hasta).Sum(d => d.AMORTIZACION),
                    VIGENTE = activas.Sum(d => d.AMORTIZACION) - mora, MORA = mora, SALDO = activas.Sum(d => d.AMORTIZACION)
                };
            }).ToList();
        }
    }
}
