using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Planilla
{
    /// <summary>The payroll deductions of period ID parameter 0 and pay type parameter 1, one row per member, in córdobas (the dollar line times its rate).</summary>
    public class rptPlanilla_cordobas : Reporte
    {
        public rptPlanilla_cordobas()
        {
            DisplayName = "Planilla en córdobas";
            Parameters.Add(new Parameter { Name = "pPeriodo", Description = "Período", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            var socios = Socios(db);
            return LineasPlanilla(db, Periodos(db, Texto(0), Texto(0), Numero(1)), Numero(1)).Select(d => Deducciones(d, Nombre(socios, d.SOCIO), d.TIPO_CAMBIO)).ToList();
        }
    }
}
