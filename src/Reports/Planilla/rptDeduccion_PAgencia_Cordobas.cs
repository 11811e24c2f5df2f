using System.Collections;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Planilla
{
    /// <summary>The payroll deductions of period ID parameter 0 and pay type parameter 1 totalled per agency of the members, in córdobas.</summary>
    public class rptDeduccion_PAgencia_Cordobas : Reporte
    {
        public rptDeduccion_PAgencia_Cordobas()
        {
            DisplayName = "Deducciones por agencia en córdobas";
            Parameters.Add(new Parameter { Name = "pPeriodo", Description = "Período", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            return DeduccionesPorAgencia(db, true);
        }
    }
}
