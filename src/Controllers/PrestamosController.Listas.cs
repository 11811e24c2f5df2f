/*
 * Loads the data that the loan views draw their selection lists from, each time the controller is
 * built. Three queries join loan requests or loans with PERSONA to get the member's name and ID
 * number. Whole lookup tables are loaded alongside them. Every result is stored both in a field
 * and in ViewBag, so any action and its view can use the same lists.
 */
using QuadeVan.Models;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace QuadeVan.Controllers
{
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public partial class PrestamosController : Controller
    {
        /// <summary>
        /// Runs for every controller instance, so all these database reads happen before any action
        /// runs.
        /// </summary>
        public PrestamosController()
        {
            // The inner join drops requests whose SOCIO has no PERSONA row. For example, CEDULA
            // "0102" and NOMBRES "Ana" give the display name "0102 Ana".
            var solicitudesAprobadas = (from t in db.PRESTAMO_SOLICITUD
                        join c in db.PERSONA on t.SOCIO equals c.ID
                        where t.ESTADO == 4
                        select new getDetailsSolped
                        {
                            Id = t.ID,
                            Name = c.CEDULA + " " + c.NOMBRES,
                        });

            // The match is an exact string test, so only loans whose DESEMBOLSO is exactly "N" are
            // listed.
            var prestamosSinDesembolso = (from t in db.PRESTAMO
                        join c in db.PERSONA on t.SOCIO equals c.ID
                        where t.DESEMBOLSO == "N"
                        select new getDetailsPrestamo
                        {
                            Id = t.ID,
                            Name = c.NOMBRES,
                            Socio = c.ID,
                            Cedula = c.CEDULA,
                            Monto = t.TOTAL
                        });

            // NameFiador is read through the PERSONA1 navigation property, not through the joined
            // row c.
            var prestamosConFiador = (from t in db.PRESTAMO
                         join c in db.PERSONA on t.SOCIO equals c.ID
                         where t.FIADOR != null && t.ESTADO == 6
                         select new getDetailsPrestamoFiador
                         {
                             Id = t.ID,
                             Name = c.NOMBRES,
                             Socio = c.ID,
                             Cedula = c.CEDULA,
                             Fiador = t.FIADOR,
                             NameFiador = t.PERSONA1.NOMBRES,
                             Monto = t.TOTAL
                         });
            // The three queries above are deferred and run only at their ToList calls below.
            _referenciaList = db.REFERENCIA_PRESTAMO.ToList();
            _tipoprestamoList = db.TIPO_PRESTAMO.ToList();
            _personaList = db.PERSONA.ToList();
            _solicitudList = solicitudesAprobadas.ToList();
            ViewBag.Solicitudes = _solicitudList;
            ViewBag.ReferenciaList = _referenciaList;
            ViewBag.TipoPrestamoList = _tipoprestamoList;
            ViewBag.PersonaList = _personaList;
            _monedaList = db.TIPO_MONEDA.ToList();
            ViewBag.MonedaList = _monedaList;
            _datoPrestamo = prestamosSinDesembolso.ToList();
            ViewBag.PrestamoList = _datoPrestamo;
            _datoPrestamoFiador = prestamosConFiador.ToList();
            ViewBag.PrestamoListFiador = _datoPrestamoFiador;
        }
    }
}
