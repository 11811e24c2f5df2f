/*
 * Lists quick-cash loan deductions across a span of payroll periods: Filas hands the period IDs in
 * parameters 0 and 1 and the pay type in parameter 2 to Periodos, reads those periods' payroll
 * lines through LineasPlanilla, keeps lines with a positive TOTAL_CAJA and adds each member's
 * name.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Planilla
{
    /// <summary>The quick-cash loan deductions of the payrolls of periods parameter 0 to parameter 1 (IDs) and pay type parameter 2, one row per member and period.</summary>
    public class rptDetalle_Deduccion_CajaFecha : Reporte
    {
        public rptDetalle_Deduccion_CajaFecha()
        {
            DisplayName = "Detalle de deducciones de caja";
            Parameters.Add(new Parameter { Name = "pPeriodoInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pPeriodoFin", Description = "Período final", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            var socios = Socios(db);
            // The same pay type, Numero(2), filters both the chosen periods and the lines read
            // from them.
            return LineasPlanilla(db, Periodos(db, Texto(0), Texto(1), Numero(2)), Numero(2)).Where(d => d.TOTAL_CAJA > 0)
                .Select(d => new { d.PERIODO, d.SOCIO, NOMBRES = Nombre(socios, d.SOCIO), d.PRINCIPAL_CAJA, d.INTERES_CAJA, d.TOTAL_CAJA, d.TIPO_CAMBIO }).ToList();
        }
    }
}
