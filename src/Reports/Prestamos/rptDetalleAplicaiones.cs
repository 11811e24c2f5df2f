/*
 * Lists the paid loan instalments that belong to a range of periods of any pay type, ordered by
 * payment date, with the member of each loan and that member's name.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Reports;

namespace QuadeVan.Models
{
    /// <summary>The loan instalments applied (paid) in periods parameter 0 to parameter 1 (IDs).</summary>
    public class rptDetalleAplicaiones : Reporte
    {
        public rptDetalleAplicaiones()
        {
            DisplayName = "Detalle de aplicaciones";
            Parameters.Add(new Parameter { Name = "pInicio", Description = "Id del período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pFin", Description = "Id del período final", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "descInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "descFin", Description = "Período final", Type = typeof(string) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            // A null pay type lets periods of every pay type in. Both IDs must name a period, or
            // the list is empty and no instalment matches.
            var periodos = Periodos(db, Texto(0), Texto(1), null);
            var socios = Socios(db);
            // Every loan is read once to map its ID to its member, which gives each instalment its
            // member without a join.
            var prestamos = db.PRESTAMO.ToDictionary(p => p.ID, p => p.SOCIO);
            return db.PRESTAMO_DETALLE.Where(d => d.PAGADA == "S" && periodos.Contains(d.PERIODO)).ToList().OrderBy(d => d.FECHA_PAGO)
                .Select(d => new { d.PERIODO, d.PRESTAMO, SOCIO = prestamos[d.PRESTAMO], NOMBRES = Nombre(socios, prestamos[d.PRESTAMO]), d.CANT_CUOTA, d.CUOTA, d.AMORTIZACION, d.INTERES, d.FECHA_PAGO, d.ROC, d.PLANILLA }).ToList();
        }
    }
}
