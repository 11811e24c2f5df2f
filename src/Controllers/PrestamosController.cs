/*
 * Declares part of an MVC controller restricted to the Administrador role, holding a database
 * context, several lists and a report object as instance fields.
 */
using QuadeVan.Models;
using System.Collections.Generic;
using System.Web.Mvc;


namespace QuadeVan.Controllers
{
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public partial class PrestamosController : Controller
    {
        /// <summary>
        /// The context is created together with the controller, so each controller instance gets
        /// its own context.
        /// </summary>
        private QuadeVanEntities db = new QuadeVanEntities();
        /// <summary>
        /// The lists start empty rather than null, so they can be enumerated or added to before
        /// anything fills them.
        /// </summary>
        private List<REFERENCIA_PRESTAMO> _referenciaList = new List<REFERENCIA_PRESTAMO>();
        private List<PERSONA> _personaList = new List<PERSONA>();
        private List<TIPO_MONEDA> _monedaList = new List<TIPO_MONEDA>();
        private List<TIPO_PRESTAMO> _tipoprestamoList = new List<TIPO_PRESTAMO>();
        private List<getDetailsSolped> _solicitudList = new List<getDetailsSolped>();
        private List<getDetailsPrestamo> _datoPrestamo = new List<getDetailsPrestamo>();
        private List<getDetailsPrestamoFiador> _datoPrestamoFiador = new List<getDetailsPrestamoFiador>();
        private List<PERIODO> _periodo = new List<PERIODO>();
        private spRptAnalisisCredito report = new spRptAnalisisCredito();
	}
}
