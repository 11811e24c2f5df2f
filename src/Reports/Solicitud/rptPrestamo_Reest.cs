/*
 * Lists the loans returned by spReestructuracion, kept only for the chosen member when the member
 * parameter is set. Each loan carries the count of its rows in spReestructuracion_saldo and the
 * sum of their AMORTIZACION.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Solicitud
{
    /// <summary>The restructurable loans (spReestructuracion) of member parameter 0 (all when none), with their unpaid principal from spReestructuracion_saldo.</summary>
    public class rptPrestamo_Reest : Reporte
    {
        public rptPrestamo_Reest()
        {
            DisplayName = "Préstamos a reestructurar";
            Parameters.Add(new Parameter { Name = "pSocio", Description = "Socio", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            int? socio = Numero(0);
            var socios = Socios(db);
            var saldos = db.spReestructuracion_saldo().ToList();
            // Both procedures are read in full and filtered in memory. A loan with saldo rows of
            // AMORTIZACION 100, 100 and 50 gets CUOTAS_PENDIENTES 3 and SALDO 250; a loan with no
            // saldo rows gets 0 and 0.
            return db.spReestructuracion().ToList().Where(r => socio == null || r.SOCIO == socio)
                .Select(r => new { PRESTAMO = r.ID, r.SOCIO, NOMBRES = Nombre(socios, r.SOCIO), CUOTAS_PENDIENTES = saldos.Count(s => s.PRESTAMO == r.ID), SALDO = saldos.Where(s => s.PRESTAMO == r.ID).Sum(s => s.AMORTIZACION) }).ToList();
        }
    }
}
