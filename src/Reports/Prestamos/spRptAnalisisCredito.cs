/*
 * Builds the row of one member from PERSONA, with salary and savings quota. It appends the
 * credit-analysis figures passed in as parameters so the page shows them beside the member's data.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Reports;

namespace QuadeVan.Models
{
    /// <summary>The credit analysis of member parameter 0: his salary and savings quota with the figures the controller computed (parameters 1 to 5).</summary>
    public class spRptAnalisisCredito : Reporte
    {
        public spRptAnalisisCredito()
        {
            DisplayName = "Análisis de crédito";
            Parameters.Add(new Parameter { Name = "Socio", Description = "Socio", Type = typeof(int) });
            Parameters.Add(new Parameter { Name = "GastoSoporteML", Description = "Gasto soporte ML", Type = typeof(decimal) });
            Parameters.Add(new Parameter { Name = "PrestamoSolicitado", Description = "Préstamo solicitado", Type = typeof(decimal) });
            Parameters.Add(new Parameter { Name = "CapacidadPago", Description = "Capacidad de pago", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "CapacidadAhorro", Description = "Capacidad por ahorro", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "RelacionGastoSM", Description = "Relación gasto / salario mensual", Type = typeof(string) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            // An unset or non-numeric member gives null, which matches no PERSONA row.
            int? socio = Numero(0);
            // The two decimal parameters are passed through as their raw values. The last three
            // are read as text with the invariant culture, so strings set on them are shown
            // unchanged.
            return db.PERSONA.Where(s => s.ID == socio).ToList().Select(s => new
            {
                SOCIO = s.ID, s.NOMBRES, s.SALARIO, s.CUOTA_AHORRO,
                GASTO_SOPORTE_ML = Parameters[1].Value, PRESTAMO_SOLICITADO = Parameters[2].Value, CAPACIDAD_PAGO = Texto(3),
                CAPACIDAD_AHORRO = Texto(4), RELACION_GASTO_SM = Texto(5)
            }).ToList();
        }
    }
}
