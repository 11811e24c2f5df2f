/*
 * Serves CRUD for REFERENCIA_PRESTAMO records, restricted to administrators, through one
 * QuadeVanEntities context per controller. The GET actions render views and return 400 or 404 for
 * a missing or unknown id. The Create and Edit POSTs do not redirect; they answer with a JSON
 * object carrying Success, Message and Id, which a script caller reads. Delete stays a form post
 * that redirects to Index.
 */
using QuadeVan.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;

namespace QuadeVan.Controllers
{
    /// <summary>
    /// Every action requires the Administrador role.
    /// </summary>
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public class Referencia_PrestamoController : Controller
    {
        /// <summary>
        /// Shared by all actions of the instance and released in Dispose.
        /// </summary>
        QuadeVanEntities db = new QuadeVanEntities();

        //
        // GET: /Referencia_Prestamo/

        public ActionResult Index()
        {
            return View(db.REFERENCIA_PRESTAMO.ToList());
        }

        //
        // GET: /Referencia_Prestamo/Details/5

        public ActionResult Details(int? id)
        {
            // A missing id yields 400 before any lookup.
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            // Find checks entities this context already tracks before it queries the database.
            REFERENCIA_PRESTAMO referencia_Prestamo = db.REFERENCIA_PRESTAMO.Find(id);
            if (referencia_Prestamo == null)
            {
                return HttpNotFound();
            }
            return View(referencia_Prestamo);
        }

        //
        // GET: /Referencia_Prestamo/Create

        public ActionResult Create()
        {
            return View();
        }

        //
        // POST: /Referencia_Prestamo/Create

        [HttpPost]
        public JsonResult Create(REFERENCIA_PRESTAMO referencia_Prestamo)
        {
            // These defaults describe a failed call and change only once the record is saved.
            bool res = false;
            string message = "";
            int id = 0;
            if (ModelState.IsValid)
            {
                // The audit fields are set on the server, and the creation user is the fixed name
                // sa rather than the signed-in identity.
                referencia_Prestamo.FECHA_CREACION = DateTime.Now;
                referencia_Prestamo.USUARIO_CREACION = "sa";
                db.REFERENCIA_PRESTAMO.Add(referencia_Prestamo);
                // ID is read only after SaveChanges, when EF has written back any value the store
                // generated for the key.
                db.SaveChanges();

                id = referencia_Prestamo.ID;

                res = true;
            }
            else
            {
                // Invalid input leaves Id at 0 and returns this message with Success false.
                res = false;
                message = "Debe llenar todos los campos requeridos";
            }

            // The client reads Success, Message and Id. Example: a valid post whose new row gets
            // ID 12 returns Success true, an empty Message and Id 12.
            return new JsonResult
            {
                Data = new
                {
                    Success = res,
                    Message = message,
                    Id = id
                }
            };
        }

        //
        // GET: /Referencia_Prestamo/Edit/5

        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            REFERENCIA_PRESTAMO referencia_Prestamo = db.REFERENCIA_PRESTAMO.Find(id);
            if (referencia_Prestamo == null)
            {
                return HttpNotFound();
            }
            return View(referencia_Prestamo);
        }

        //
        // POST: /Referencia_Prestamo/Edit

        [HttpPost]
        public JsonResult Edit(REFERENCIA_PRESTAMO referencia_Prestamo)
        {
            bool res = false;
            string message = "";
            int id = 0;
            if (ModelState.IsValid)
            {
                // As in Create, the modification user is the fixed name sa.
                referencia_Prestamo.FECHA_MODIFICACION = DateTime.Now;
                referencia_Prestamo.USUARIO_MODIFICACION = "sa";
                // Marking the posted, detached entity Modified makes SaveChanges overwrite every
                // mapped column with the posted values.
                db.Entry(referencia_Prestamo).State = EntityState.Modified;
                db.SaveChanges();


                // The edit path never sets id, so this response carries Id 0.
                res = true;
            }
            else
            {
                res = false;
                message = "Debe llenar todos los campos requeridos";
            }

            return new JsonResult
            {
                Data = new
                {
                    Success = res,
                    Message = message,
                    Id = id
                }
            };
        }

        //
        // GET: /Referencia_Prestamo/Delete/5

        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            REFERENCIA_PRESTAMO referencia_Prestamo = db.REFERENCIA_PRESTAMO.Find(id);
            if (referencia_Prestamo == null)
            {
                return HttpNotFound();
            }
            return View(referencia_Prestamo);
        }

        //
        // POST: /Referencia_Prestamo/Delete/5

        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // Serves the POST to Delete once the antiforgery token passes, then redirects to
            // Index.
            REFERENCIA_PRESTAMO referencia_Prestamo = db.REFERENCIA_PRESTAMO.Find(id);
            db.REFERENCIA_PRESTAMO.Remove(referencia_Prestamo);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // The context is released only on explicit disposal.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
