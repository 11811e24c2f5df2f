using System;
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Ahorro
{
    /// <summary>Every member's savings balance at the cut-off date asked on the page (today when unset), from spSaldosAhorros.</summary>
    public class rptAsociadosSaldosAhorro : Reporte
    {
        public rptAsociadosSaldosAhorro()
        {
            DisplayName = "Saldos de ahorro de asociados";
            Parameters.Add(new Parameter { Name = "pFechaCorte", Description = "Fecha de corte", Type = typeof(DateTime) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            return db.spSaldosAhorros(Fecha(0) ?? DateTime.Today, null).ToList();
        }
    }
}
