/*
 * Lists the loan applications dated within the span of the two period parameters whose ESTADO is 3
 * or more, ordered by application date. Each carries the member's name and a result label derived
 * from its state.
 */
using System;
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Solicitud
{
    /// <summary>The loan applications decided (approved 4 and later, denied 3 and 5) from period text parameter 0 to parameter 1 ("NN/YYYY").</summary>
    public class rptSolicitudesAprobadasDenenegadas : Reporte
    {
        public rptSolicitudesAprobadasDenenegadas()
        {
            DisplayName = "Solicitudes aprobadas y denegadas";
            Parameters.Add(new Parameter { Name = "pInicio", Description = "Período inicial", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pFin", Description = "Período final", Type = typeof(string) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            DateTime? desde = Desde(db, Texto(0)), hasta = Hasta(db, Texto(1));
            var socios = Socios(db);
            // ESTADO 3 and 5 read Denegada, and every other state from 3 up (4, 6 and so on) reads
            // Aprobada. A state of 2 or below is left out, and a null bound leaves no row.
            return db.PRESTAMO_SOLICITUD.Where(s => s.FECHA_SOLICITUD >= desde && s.FECHA_SOLICITUD <= hasta && s.ESTADO >= 3).ToList().OrderBy(s => s.FECHA_SOLICITUD)
                .Select(s => new { SOLICITUD = s.ID, s.FECHA_SOLICITUD, s.SOCIO, NOMBRES = Nombre(socios, s.SOCIO), s.MONTO, s.PLAZO, RESULTADO = s.ESTADO == 3 || s.ESTADO == 5 ? "Denegada" : "Aprobada" }).ToList();
        }
    }
}
