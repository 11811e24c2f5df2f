/*
 * Builds the rows for funeral aid delivered in one period with one pay type. Member names and
 * kinship descriptions come from lookups loaded once, and each aid's amount is summed from that
 * period's quotas.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Reports;

namespace QuadeVan.Models
{
    /// <summary>The funeral aid delivered (AYUDA_FUNERAL) in period ID parameter 0 of pay type parameter 2, each with the quotas raised for it.</summary>
    public class rptAyudaEntregada : Reporte
    {
        public rptAyudaEntregada()
        {
            DisplayName = "Ayuda funeral entregada";
            Parameters.Add(new Parameter { Name = "pPeriodo", Description = "Id del período", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "descPeriodo", Description = "Período", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            string periodo = Texto(0);
            int? pago = Numero(2);
            var socios = Socios(db);
            // A kinship ID missing from this dictionary gives a null PARENTESCO instead of an
            // exception.
            var parentescos = db.PARENTESCO.ToDictionary(p => p.ID, p => p.DESCRIPCION);
            // These quotas are loaded once and scanned for each aid. The quotas whose
            // SOCIO_OCURRENCIA is the aid's member are summed, so quotas of 10 and 15 give a MONTO
            // of 25, and no matching quota gives 0.
            var cuotas = db.AYUDA_FUNERAL_DET.Where(d => d.PERIODO == periodo && d.TIPO_PAGO == pago).ToList();
            return db.AYUDA_FUNERAL.Where(a => a.PERIODO == periodo && a.TIPO_PAGO == pago).ToList().OrderBy(a => a.SOCIO)
                .Select(a => new { a.PERIODO, a.SOCIO, NOMBRES = Nombre(socios, a.SOCIO), a.NOMBRE_FALLECIDO, PARENTESCO = parentescos.ContainsKey(a.PARENTESCO) ? parentescos[a.PARENTESCO] : null,
                                   a.FECHA_OCURRENCIA, MONTO = cuotas.Where(d => d.SOCIO_OCURRENCIA == a.SOCIO).Sum(d => d.MONTO), a.APLICADO, a.ROC }).ToList();
        }
    }
}
