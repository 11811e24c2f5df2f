using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Cierre
{
    /// <summary>Each member's surplus of the fiscal year asked on the page (the last surplus closing when unset), from spListarTotalCalculoCadaSocioExcedente.</summary>
    public class rptExcedente : Reporte
    {
        public rptExcedente()
        {
            DisplayName = "Excedentes";
            Parameters.Add(new Parameter { Name = "pAnio", Description = "Año fiscal", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            var anio = Numero(0) ?? db.CIERRE.Where(c => c.TIPO == "E").Select(c => (int?)c.ANO_FISCAL).Max();
            if (anio == null) return new object[0];
            return db.spListarTotalCalculoCadaSocioExcedente(anio.ToString()).ToList();
        }
    }
}
