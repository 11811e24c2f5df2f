/*
 * Lists each payroll line's deductions in dollars over a range of periods of one pay type, only
 * for the members of one agency.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Planilla
{
    /// <summary>The payroll deductions (dollars) of periods parameter 0 to parameter 1 (IDs) and pay type parameter 2 of the members of agency parameter 3.</summary>
    public class rptPlanilladeduccionAgencia : Reporte
    {
        public rptPlanilladeduccionAgencia()
        {
            DisplayName = "Planilla de deducciones por agencia";
            Parameters.Add(new Parameter { Name = "pPeriodoInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pPeriodoFin", Description = "Período final", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
            Parameters.Add(new Parameter { Name = "pAgencia", Description = "Agencia", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            // An unset or non-numeric agency gives null, and the in-memory comparison below then
            // keeps only members whose AGENCIA is null.
            int? agencia = Numero(3);
            var socios = Socios(db);
            // Lines whose member is missing from PERSONA are dropped before the agency lookup, and
            // factor 1 keeps the stored dollars, rounded to cents.
            return LineasPlanilla(db, Periodos(db, Texto(0), Texto(1), Numero(2)), Numero(2)).Where(d => socios.ContainsKey(d.SOCIO) && socios[d.SOCIO].AGENCIA == agencia)
                .Select(d => Deducciones(d, Nombre(socios, d.SOCIO), 1)).ToList();
        }
    }
}
