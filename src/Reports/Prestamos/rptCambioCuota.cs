/*
 * Lists the savings-quota changes recorded for one period, keeping only the members of one pay
 * type, each with the member's name.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Reports;

namespace QuadeVan.Models
{
    /// <summary>The savings-quota changes (CAMBIO_CAHORRO) of period ID parameter 0 of the members of pay type parameter 1.</summary>
    public class rptCambioCuota : Reporte
    {
        public rptCambioCuota()
        {
            DisplayName = "Cambios de cuota";
            Parameters.Add(new Parameter { Name = "pPeriodo", Description = "Id del período", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
            Parameters.Add(new Parameter { Name = "descPeriodo", Description = "Período", Type = typeof(string) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            string periodo = Texto(0);
            int? pago = Numero(1);
            var socios = Socios(db);
            // Only the period filter runs in the database, matching the parameter's exact text.
            // The pay type tested is the member's own TIPO_PAGO in PERSONA, not the period's, so
            // changes of members missing from PERSONA are dropped.
            return db.CAMBIO_CAHORRO.Where(c => c.PERIODO == periodo).ToList().Where(c => socios.ContainsKey(c.SOCIO) && socios[c.SOCIO].TIPO_PAGO == pago)
                .Select(c => new { c.PERIODO, c.SOCIO, NOMBRES = Nombre(socios, c.SOCIO), c.CUOTA_ANTERIOR, c.CUOTA_NUEVA, c.FECHA_CREACION }).ToList();
        }
    }
}
