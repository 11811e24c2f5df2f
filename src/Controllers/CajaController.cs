/*
 * Serves the cash-register screens to users in the Administrador role. The constructor loads every
 * person into ViewBag before any action runs. GetCajas returns today's cash entries as JSON.
 * Create fills the dropdown lists for the new-entry form. BuscarSocio answers name searches for
 * active members who have contribution rows. All of them share one database context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Data;
using QuadeVan.Models;
using System.Data.Entity;

namespace QuadeVan.Controllers
{
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public partial class CajaController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by the constructor and every action.
        /// </summary>
        private QuadeVanEntities db = new QuadeVanEntities();
        private List<getDetailsSocio> _datoPersona = new List<getDetailsSocio>();

    public CajaController() {
      // Runs on each request and loads all PERSONA rows, including ones with FECHA_BAJA set.
      _datoPersona = db.PERSONA.Select(t => new getDetailsSocio {
            Id = t.ID,
            Empleado = t.NO_EMPLEADO,
            Name = t.NOMBRES,
            Cedula = t.CEDULA,
        }).ToList();
        ViewBag.PersonaList = _datoPersona;
    }
        // GET: Caja
        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public System.Web.Mvc.JsonResult GetCajas()
        {
            // TruncateTime compares date parts in the database, so only rows dated on the server's
            // current day match. ANULADA maps S to Si and N to No, and passes any other value
            // through. The date string has no zero padding.
            var Data = (from p in db.CAJA
                    where (DbFunctions.TruncateTime(p.FECHA_TRANSACCION) == DbFunctions.TruncateTime(System.DateTime.Now))
                    select new
                    { ID = p.ID, CONSECUTIVO = p.CONSECUTIVO, FECHA_TRANSACCION = p.FECHA_TRANSACCION.Day + "/" + p.FECHA_TRANSACCION.Month + "/" + p.FECHA_TRANSACCION.Year, TRANSACCION = p.TRANSACCION_CAJA.DESCRIPCION, SOCIO = p.SOCIO, NOMBRE = p.PERSONA.NOMBRES, CONCEPTO = p.CONCEPTO, ANULADA = p.ANULADA == "S" ? "Si" : p.ANULADA == "N" ? "No" : p.ANULADA }
                           ).ToList();
            // The rows are wrapped as { Data: [...] }, so the client reads the list under a Data
            // key.
            return new System.Web.Mvc.JsonResult
            {
                Data = new { Data }

            };
        }
        public ActionResult Create()
        {

            ViewBag.PARENTESCO = new SelectList(db.PARENTESCO, "ID", "DESCRIPCION").ToList();

            ViewBag.socio_ocurrencia = new SelectList(db.PERSONA, "ID", "NOMBRES");

            ViewBag.FONDO = new SelectList(db.TIPO_FONDO, "ID", "DESCRIPCION");

            // Transaction types 14, 9 and 17 are left out of the choices.
            ViewBag.TRANSACCION = new SelectList(db.TRANSACCION_CAJA.Where(x => x.ID_TRANSACCION_CAJA != 14 && x.ID_TRANSACCION_CAJA !=9 && x.ID_TRANSACCION_CAJA != 17), "ID_TRANSACCION_CAJA", "DESCRIPCION");
            // Each label is the description plus "--" plus the currency symbol. The same query
            // feeds both denomination lists.
            var denominaciones = (from d in db.TIPO_DENOMINACION
                                   join m in db.TIPO_MONEDA on d.MONEDA equals m.ID
                                  select new {
                                      ID=d.ID,
                                      DESCRIPCION=d.DESCRIPCION+"--"+m.SIMBOLO
                                  });
            ViewBag.denominacion = new SelectList(denominaciones, "ID", "DESCRIPCION");
            ViewBag.denominacion_recibida = new SelectList(denominaciones, "ID", "DESCRIPCION");

            return View();
        }
        [HttpPost]
        public JsonResult BuscarSocio(string nombre)
        {
            var buscador = new List<AutoCompleteCaja>();
            // The inner join drops persons with no APORTACION row and repeats persons who have
            // several. Name is the ID, two spaces, then the names, so the search text can also
            // match the ID.
            buscador = db.PERSONA.Where(X => X.FECHA_BAJA == null).Join
                (db.APORTACION, a => a.ID, ar => ar.SOCIO, (a, ar) => new AutoCompleteCaja {
                    Id = a.ID,
                    Empleado = a.NO_EMPLEADO,
                    Cedula = a.CEDULA,
                    Name = a.ID + "  " + a.NOMBRES,
                    Salario = a.SALARIO,
                    Cuota = a.CUOTA_AHORRO,
                    Tipo_Pago = a.TIPO_PAGO,
                    aportacion = ar.ID}).Where(z => z.Name.Contains(nombre)).ToList();
            return Json(buscador, JsonRequestBehavior.AllowGet);
        }
    }
}
