/*
 * Lists the loan applications of a range of periods, ordered by application date, with the
 * member's name and the loan type and state shown by description.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Reports;

namespace QuadeVan.Models
{
    /// <summary>The loan applications of periods parameter 0 to parameter 1 (IDs).</summary>
    public class rptDetalleSolicitudPrestamo : Reporte
    {
        public rptDetalleSolicitudPrestamo()
        {
            DisplayName = "Detalle de solicitudes de préstamo";
            Parameters.Add(new Parameter { Name = "pInicio", Description = "Id del período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pFin", Description = "Id del período final", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "descInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "descFin", Description = "Período final", Type = typeof(string) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            // With a null pay type, periods of every pay type that lie between the two IDs' dates
            // count.
            var periodos = Periodos(db, Texto(0), Texto(1), null);
            var socios = Socios(db);
            // Both lookup tables are read whole, so each application's type and state IDs become
            // descriptions in memory, while the guarantor stays an ID.
            var tipos = db.TIPO_PRESTAMO.ToDictionary(t => t.ID, t => t.DESCRIPCION);
            var estados = db.ESTADO_PRESTAMO.ToDictionary(t => t.ID, t => t.DESCRIPCION);
            // Only the period filter reaches the database; the sorting and the lookups follow
            // ToList.
            return db.PRESTAMO_SOLICITUD.Where(s => periodos.Contains(s.PERIODO)).ToList().OrderBy(s => s.FECHA_SOLICITUD)
                .Select(s => new { SOLICITUD = s.ID, s.FECHA_SOLICITUD, s.PERIODO, s.SOCIO, NOMBRES = Nombre(socios, s.SOCIO), s.FIADOR, TIPO_PRESTAMO = tipos[s.TIPO_PRESTAMO], s.MONTO, s.PLAZO, ESTADO = estados[s.ESTADO] }).ToList();
        }
    }
}
