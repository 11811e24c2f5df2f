/*
 * Lists each member's savings deduction from the payroll lines of one period and pay type, along
 * with its value in córdobas.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Planilla
{
    /// <summary>The savings deductions of the payroll of period ID parameter 0 and pay type parameter 1, in dollars and córdobas.</summary>
    public class rptDetalle_Deduccion_Ahorro : Reporte
    {
        public rptDetalle_Deduccion_Ahorro()
        {
            DisplayName = "Detalle de deducciones de ahorro";
            Parameters.Add(new Parameter { Name = "pPeriodo", Description = "Período", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            var socios = Socios(db);
            // The period ID is passed as both ends of the range, so only that period is read.
            // Lines with no savings quota are dropped, and CORDOBAS is the quota times the rate,
            // so 20 at a rate of 36 gives 720.
            return LineasPlanilla(db, Periodos(db, Texto(0), Texto(0), Numero(1)), Numero(1)).Where(d => d.CUOTA_AHORRO > 0)
                .Select(d => new { d.PERIODO, d.SOCIO, NOMBRES = Nombre(socios, d.SOCIO), d.CUOTA_AHORRO, d.TIPO_CAMBIO, CORDOBAS = d.CUOTA_AHORRO * d.TIPO_CAMBIO }).ToList();
        }
    }
}
