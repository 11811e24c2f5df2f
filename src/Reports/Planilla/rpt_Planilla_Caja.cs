/*
 * Totals each member's quick-cash deductions over a range of payroll periods of one pay type, one
 * row per member in member-ID order.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Planilla
{
    /// <summary>The quick-cash loan deductions of the payrolls of periods parameter 0 to parameter 1 (IDs) and pay type parameter 2, totalled per member.</summary>
    public class rpt_Planilla_Caja : Reporte
    {
        public rpt_Planilla_Caja()
        {
            DisplayName = "Planilla de caja";
            Parameters.Add(new Parameter { Name = "pPeriodoInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pPeriodoFin", Description = "Período final", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            var socios = Socios(db);
            // Lines with no quick-cash deduction are dropped first, and the rest are grouped by
            // member across all the periods. A member with 20 in one period and 20.5 in the next
            // gets one row with TOTAL_CAJA 40.5, and the sums are not rounded.
            return LineasPlanilla(db, Periodos(db, Texto(0), Texto(1), Numero(2)), Numero(2)).Where(d => d.TOTAL_CAJA > 0).GroupBy(d => d.SOCIO).OrderBy(g => g.Key)
                .Select(g => new { SOCIO = g.Key, NOMBRES = Nombre(socios, g.Key), PRINCIPAL_CAJA = g.Sum(d => d.PRINCIPAL_CAJA), INTERES_CAJA = g.Sum(d => d.INTERES_CAJA), TOTAL_CAJA = g.Sum(d => d.TOTAL_CAJA) }).ToList();
        }
    }
}
