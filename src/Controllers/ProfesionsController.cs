/*
 * Provides list, detail, create, edit and delete pages for PROFESION records, using one
 * QuadeVanEntities context held by each controller instance. The GET actions load a record by key,
 * answering 400 when the id is missing and 404 when no record has that key. The POST actions stamp
 * audit fields with the current time and the signed-in user's name, save, and redirect to Index.
 * The context is released when the controller is disposed.
 */
using QuadeVan.Models;
using Microsoft.AspNet.Identity;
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
    public class ProfesionsController : AbstractController
    {
        /// <summary>
        /// Shared by all actions the instance serves and released in Dispose.
        /// </summary>
        QuadeVanEntities db = new QuadeVanEntities();

        //
        // GET: /Profesions/

        public ActionResult Index()
        {
            return View(db.PROFESION.ToList());
        }

        //
        // GET: /Profesions/Details/5

        public ActionResult Details(int? id)
        {
            // A route without an id gets 400 and no lookup is made.
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            // Find returns an entity this context already tracks before it queries the database.
            PROFESION profesion = db.PROFESION.Find(id);
            if (profesion == null)
            {
                return HttpNotFound();
            }
            return View(profesion);
        }

        //
        // GET: /Profesions/Create

        public ActionResult Create()
        {
            return View();
        }




        //
        // POST: /Profesions/Create
        [HttpPost]
        public ActionResult Create(PROFESION profesion)
        {
            // When binding or validation fails, the form is shown again with the posted values so
            // the user can correct them.
            if (ModelState.IsValid)
            {
                // The creation time and user are set on the server, replacing anything posted for
                // these fields.
                profesion.FECHA_CREACION = DateTime.Now;
                profesion.USUARIO_CREACION = User.Identity.GetUserName();
                db.PROFESION.Add(profesion);
                db.SaveChanges();
                return RedirectToAction("Index");
            }

            return View(profesion);
        }

        //
        // GET: /Profesions/Edit/5

        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            PROFESION profesion = db.PROFESION.Find(id);
            if (profesion == null)
            {
                return HttpNotFound();
            }
            return View(profesion);
            
        }

        //
        // POST: /Profesions/Edit/5

        [HttpPost]
        public ActionResult Edit([Bind(Include = "ID,DESCRIPCION,USUARIO_CREACION,FECHA_CREACION,USUARIO_MODIFICACION,FECHA_MODIFICACION")] PROFESION profesion)
        {
            if (ModelState.IsValid)
            {
                // Only the modification stamp is set here. The creation fields keep whatever
                // values the form posted, because the Bind list admits them.
                profesion.FECHA_MODIFICACION = DateTime.Now;
                profesion.USUARIO_MODIFICACION = User.Identity.GetUserName();
                // Marking the detached entity Modified makes SaveChanges write every mapped
                // column, not only the ones that changed.
                db.Entry(profesion).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(profesion);
        }

        //
        // GET: /Profesions/Delete/5

        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            PROFESION profesion = db.PROFESION.Find(id);
            if (profesion == null)
            {
                return HttpNotFound();
            }
            return View(profesion);
        }

        //
        // POST: /Profesions/Delete/5

        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // Serves the POST to Delete, and only after the antiforgery token check passes.
            PROFESION profesion = db.PROFESION.Find(id);
            db.PROFESION.Remove(profesion);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // The context is released only on explicit disposal, not from a finalizer.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
