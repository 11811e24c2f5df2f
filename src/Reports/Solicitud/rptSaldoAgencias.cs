/*
 * Returns the per-agency loan balances that spSaldoAgencias computes for the span between the
 * dates derived from the two period parameters.
 */
using System;
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Solicitud
{
    /// <summary>The loan balances per agency (spSaldoAgencias) of the loans made from period text parameter 0 to parameter 1 ("NN/YYYY").</summary>
    public class rptSaldoAgencias : Reporte
    {
        public rptSaldoAgencias()
        {
            DisplayName = "Saldos por agencia";
            Parameters.Add(new Parameter { Name = "pInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pFin", Description = "Período final", Type = typeof(string) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            DateTime? desde = Desde(db, Texto(0)), hasta = Hasta(db, Texto(1));
            // If either period gives no date, the report is empty and the procedure is never
            // called, so it never receives a null bound.
            if (desde == null || hasta == null) return new object[0];
            return db.spSaldoAgencias(desde, hasta).ToList();
        }
    }
}
