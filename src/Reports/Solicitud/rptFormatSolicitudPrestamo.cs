/*
 * Builds the form for the single application whose ID equals the number parameter, with the
 * member's name, CEDULA and SALARIO, the guarantor's name and the loan type's description. When no
 * number is given, no application matches and the form has no rows.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Solicitud
{
    /// <summary>The loan application form of the application asked on the page (none until it is given): member, guarantor and loan asked for.</summary>
    public class rptFormatSolicitudPrestamo : Reporte
    {
        public rptFormatSolicitudPrestamo()
        {
            DisplayName = "Solicitud de préstamo";
            Parameters.Add(new Parameter { Name = "pSolicitud", Description = "Número de solicitud", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            int? solicitud = Numero(0);
            var socios = Socios(db);
            var tipos = db.TIPO_PRESTAMO.ToDictionary(t => t.ID, t => t.DESCRIPCION);
            // The query is materialized by ToList before the projection, because Nombre, socios
            // and the tipos dictionary are plain C# lookups. tipos[...] throws
            // KeyNotFoundException when the application's type has no TIPO_PRESTAMO row.
            return db.PRESTAMO_SOLICITUD.Where(s => s.ID == solicitud).ToList().Select(s => new
            {
                SOLICITUD = s.ID, s.FECHA_SOLICITUD, s.SOCIO, NOMBRES = Nombre(socios, s.SOCIO), socios[s.SOCIO].CEDULA, socios[s.SOCIO].SALARIO,
                s.FIADOR, NOMBRES_FIADOR = Nombre(socios, s.FIADOR), TIPO_PRESTAMO = tipos[s.TIPO_PRESTAMO], s.MONTO, s.PLAZO, s.RAZON
            }).ToList();
        }
    }
}
