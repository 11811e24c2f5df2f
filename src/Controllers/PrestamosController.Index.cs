using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using QuadeVan.Models;
namespace QuadeVan.Controllers
{
    public partial class PrestamosController : Controller
    {

        [HttpPost]
        public JsonResult BuscarSolicitud(string nombre)
        {
            // Lists approved requests (status 4) that no PRESTAMO row points to yet. The Contains
            // filter runs on the composed label, so one search box matches request id, member id,
            // employee number, ID card or names; a null nombre is not guarded.
            List<getDetailsSolped> solicitudes = (from t in db.PRESTAMO_SOLICITUD join c in db.PERSONA on t.SOCIO equals c.ID where t.ESTADO == 4 && !(from p in db.PRESTAMO select p.SOLICITUD).Contains(t.ID) select new getDetailsSolped { Id = t.ID, Name = "Solicitud: " + t.ID + "No Socio" + c.ID + "No Empleado: " + c.NO_EMPLEADO + " Cedula: " + c.CEDULA + " Nombres: " + c.NOMBRES + "" }).Where(z => z.Name.Contains(nombre)).ToList();
            return Json(solicitudes, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Index()
        {
            // Loads the status, request, reference and type together so the list view avoids one
            // query per row.
            var prestamo = db.PRESTAMO.Include(p => p.ESTADO_PRESTAMO).Include(p => p.PRESTAMO_SOLICITUD).Include(p => p.REFERENCIA_PRESTAMO).Include(p => p.TIPO_PRESTAMO1);
            return View(prestamo.ToList());
        }

        // GET: Prestamos/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find checks tracked entities before querying, and returns null when no key matches.
            PRESTAMO pRESTAMO = db.PRESTAMO.Find(id);
            if (pRESTAMO == null)
            {
                return HttpNotFound();
            }
            return View(pRESTAMO);
        }


        
        // GET: Prestamos/Create
        public ActionResult Create()
        {      
            return View();
        }
    }
}
