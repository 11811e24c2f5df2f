using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Planilla
{
    /// <summary>The payroll of period ID parameter 0 and pay type parameter 1 totalled per deduction, from spPlanilla_Consolidada_cordoba (its EF import keeps only a count, so its rows are read with SqlQuery).</summary>
    public class rpt_Planilla_Consolidad_Cordoba : Reporte
    {
        public rpt_Planilla_Consolidad_Cordoba()
        {
            DisplayName = "Planilla consolidada en córdobas";
            Parameters.Add(new Parameter { Name = "pPeriodo", Description = "Período", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            int periodo;
            if (!int.TryParse(Texto(0), out periodo)) return new object[0];
            return db.Database.SqlQuery<Consolidado>("SELECT * FROM \"spPlanilla_Consolidada_cordoba\"(@p0, @p1)", periodo, Numero(1) ?? 0).ToList();
        }
    }
}
