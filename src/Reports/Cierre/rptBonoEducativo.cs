/*
 * Lists the school bonus of one fiscal year: Filas uses parameter 0 as the year, or else the
 * latest bonus closing, then reads that year's "B" detail lines, sorted by LINEA, each with its
 * member's name.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Cierre
{
    /// <summary>The school bonus (CIERRE_DETALLE "B") of the fiscal year asked on the page (the last bonus closing when unset).</summary>
    public class rptBonoEducativo : Reporte
    {
        public rptBonoEducativo()
        {
            DisplayName = "Bono educativo";
            Parameters.Add(new Parameter { Name = "pAnio", Description = "Año fiscal", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            // The cast to int? lets Max return null instead of throwing when no "B" closing
            // exists.
            var anio = Numero(0) ?? db.CIERRE.Where(c => c.TIPO == "B").Select(c => (int?)c.ANO_FISCAL).Max();
            var socios = Socios(db);
            return db.CIERRE_DETALLE.Where(d => d.ANO_FISCAL == anio && d.TIPO == "B").ToList().OrderBy(d => d.LINEA)
                .Select(d => new { d.ANO_FISCAL, d.SOCIO, NOMBRES = Nombre(socios, d.SOCIO), d.DIAS_ACTIVO, d.PORCENT_BONO, d.BONO, d.BONO_PROPORCIONAL, d.COMPLETO }).ToList();
        }
    }
}
