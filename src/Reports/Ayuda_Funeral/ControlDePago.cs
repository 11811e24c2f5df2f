/*
 * Builds the funeral-aid payment control rows. The period range and pay type first become a list
 * of period IDs. The quotas in those periods are then fetched, ordered by period and member, and
 * given the names of both the member and the occurrence member.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Reports;

namespace QuadeVan.Models
{
    /// <summary>The funeral-aid quotas (AYUDA_FUNERAL_DET) of pay type parameter 3 in the periods parameter 0 to parameter 1 (IDs), paid or not as parameter 2 ("S"/"N") says.</summary>
    public class ControlDePago : Reporte
    {
        public ControlDePago()
        {
            DisplayName = "Control de pago de ayuda funeral";
            // Filas reads these parameters by position as Texto(0), Texto(1), Texto(2) and
            // Numero(3), so reordering these calls changes what it reads.
            Parameters.Add(new Parameter { Name = "pPeriodoInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pPeriodoFin", Description = "Período final", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pPagado", Description = "Pagado", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            int? pago = Numero(3);
            string pagado = Texto(2);
            var periodos = Periodos(db, Texto(0), Texto(1), pago);
            var socios = Socios(db);
            // The period, paid-flag and pay-type filters run in the query. The ordering and the
            // name lookups run on the loaded list.
            return db.AYUDA_FUNERAL_DET.Where(d => periodos.Contains(d.PERIODO) && d.PAGADO == pagado && d.TIPO_PAGO == pago).ToList()
                .OrderBy(d => d.PERIODO).ThenBy(d => d.SOCIO)
                .Select(d => new { d.PERIODO, d.SOCIO, NOMBRES = Nombre(socios, d.SOCIO), d.SOCIO_OCURRENCIA, NOMBRES_OCURRENCIA = Nombre(socios, d.SOCIO_OCURRENCIA), d.MONTO, d.PAGADO, d.FECHA_PAGO, d.ROC }).ToList();
        }
    }
}
