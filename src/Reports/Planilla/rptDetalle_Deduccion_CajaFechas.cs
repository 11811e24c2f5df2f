/*
 * Lists the payroll-paid instalments of type 3 loans that fall between two optional dates, each
 * with its member's name. The loans of that type are read once into a map from loan ID to member.
 * That map both filters the paid instalments and supplies each one's member, and the rows come out
 * in payment order.
 */
using System;
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Planilla
{
    /// <summary>The quick-cash loan instalments (TIPO_PRESTAMO 3) paid through the payroll between the dates asked on the page (all when unset).</summary>
    public class rptDetalle_Deduccion_CajaFechas : Reporte
    {
        public rptDetalle_Deduccion_CajaFechas()
        {
            DisplayName = "Detalle de deducciones de caja rápida";
            // Fecha(0) and Fecha(1) read these two by position, so their order here decides which
            // is the start.
            Parameters.Add(new Parameter { Name = "pFechaInicio", Description = "Desde", Type = typeof(DateTime) });
            Parameters.Add(new Parameter { Name = "pFechaFin", Description = "Hasta", Type = typeof(DateTime) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            DateTime? desde = Fecha(0), hasta = Fecha(1);
            var socios = Socios(db);
            var prestamos = db.PRESTAMO.Where(p => p.TIPO_PRESTAMO == 3).ToDictionary(p => p.ID, p => p.SOCIO);
            // ToList ends the database query, so the map test and the date bounds run in memory,
            // and an unset bound is skipped. The upper bound is the day after Hasta, so a payment
            // at any hour of the Hasta day is still below it and is kept.
            return db.PRESTAMO_DETALLE.Where(d => d.PAGADA == "S" && d.PLANILLA != null).ToList()
                .Where(d => prestamos.ContainsKey(d.PRESTAMO) && (desde == null || d.FECHA_PAGO >= desde) && (hasta == null || d.FECHA_PAGO < hasta.Value.AddDays(1)))
                .OrderBy(d => d.FECHA_PAGO)
                .Select(d => new { d.FECHA_PAGO, d.PRESTAMO, SOCIO = prestamos[d.PRESTAMO], NOMBRES = Nombre(socios, prestamos[d.PRESTAMO]), d.CANT_CUOTA, d.CUOTA, d.AMORTIZACION, d.INTERES, d.PLANILLA }).ToList();
        }
    }
}
