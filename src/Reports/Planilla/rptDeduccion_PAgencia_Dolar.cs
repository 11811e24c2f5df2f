using System;
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Planilla
{
    /// <summary>The payroll deductions of period ID parameter 0 and pay type parameter 1 totalled per agency of the members, in dollars.</summary>
    public class rptDeduccion_PAgencia_Dolar : Reporte
    {
        public rptDeduccion_PAgencia_Dolar()
        {
            DisplayName = "Deducciones por agencia en dólares";
            Parameters.Add(new Parameter { Name = "pPeriodo", Description = "Período", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pTipoPago", Description = "Tipo de pago", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            var socios = Socios(db);
            var agencias = db.AGENCIA.ToDictionary(a => a.ID, a => a.NOMBRE);
            return LineasPlanilla(db, Periodos(db, Texto(0), Texto(0), Numero(1)), Numero(1))
                .GroupBy(d => socios.ContainsKey(d.SOCIO) ? socios[d.SOCIO].AGENCIA : null).OrderBy(g => g.Key)
                .Select(g => new { AGENCIA = g.Key != null && agencias.ContainsKey(g.Key.Value) ? agencias[g.Key.Value] : null, SOCIOS = g.Count(),
                                   CUOTA_AHORRO = Math.Round(g.Sum(d => d.CUOTA_AHORRO * 1), 2), APORTACION = Math.Round(g.Sum(d => d.APORTACION * 1), 2),
                                   TOTAL_REGULAR = Math.Round(g.Sum(d => d.TOTAL_REGULAR * 1), 2), TOTAL_ESCOLAR = Math.Round(g.Sum(d => d.TOTAL_ESCOLAR * 1), 2), TOTAL_CAJA = Math.Round(g.Sum(d => d.TOTAL_CAJA * 1), 2),
                                   AYUDA_FUNERAL = Math.Round(g.Sum(d => d.AYUDA_FUNERAL * 1), 2), AYUDA_VOLUNTARIA = Math.Round(g.Sum(d => d.AYUDA_VOLUNTARIA * 1), 2) }).ToList();
        }
    }
}
