/*
 * Filas loads the account and member lookups once, then fetches every withdrawal and applies the
 * optional date filter and the ordering in memory.
 */
using System;
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Ahorro
{
    /// <summary>The savings withdrawals (AHORRO_DETALLE "S") between the dates asked on the page (all when unset).</summary>
    public class rptRetiroAhorro : Reporte
    {
        public rptRetiroAhorro()
        {
            DisplayName = "Retiros de ahorro";
            Parameters.Add(new Parameter { Name = "pFechaInicio", Description = "Desde", Type = typeof(DateTime) });
            Parameters.Add(new Parameter { Name = "pFechaFin", Description = "Hasta", Type = typeof(DateTime) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            DateTime? desde = Fecha(0), hasta = Fecha(1);
            // Every withdrawal's AHORRO must be a key here, because the indexer below throws for
            // an account it does not find.
            var cuentas = db.AHORRO.ToDictionary(a => a.ID, a => a.SOCIO);
            var socios = Socios(db);
            // The end date is compared with < after adding a day, so withdrawals at any time on
            // the end day are kept. A null bound skips its side of the filter.
            return db.AHORRO_DETALLE.Where(d => d.TRANSACCION == "S").ToList()
                .Where(d => (desde == null || d.FECHA_TRANSACCION >= desde) && (hasta == null || d.FECHA_TRANSACCION < hasta.Value.AddDays(1)))
                .OrderBy(d => d.FECHA_TRANSACCION)
                .Select(d => new { d.FECHA_TRANSACCION, d.AHORRO, SOCIO = cuentas[d.AHORRO], NOMBRES = Nombre(socios, cuentas[d.AHORRO]), d.MONTO, d.MONEDA, d.CONCEPTO, d.CHEQUE, d.ROC, d.CONSECUTIVO }).ToList();
        }
    }
}
