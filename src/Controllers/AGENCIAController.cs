/*
 * An administrator-only MVC controller for listing, viewing, creating, editing and deleting
 * AGENCIA records through an Entity Framework context. The GET actions look records up and render
 * views. The Create and Edit posts answer with JSON carrying Result, Mensaje and idAgencia rather
 * than redirecting. Deletion takes two steps: a GET that shows the record, then a posted
 * confirmation. A context field lives as long as the controller and is released in Dispose, while
 * the Create post opens its own context.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using QuadeVan.Models.ViewModels;
using System.Web.Mvc;
using QuadeVan.Models;
using Microsoft.AspNet.Identity;

namespace QuadeVan.Controllers
{
    class getDetailsBeneficiario
    {

        public int Value { get; set; }
        public string Text { get; set; }
    }

    [AccessDeniedAuthorize(Roles = "Administrador")]
    public class AGENCIAController : Controller
    {
        /// <summary>
        /// Shared by every action except the Create post, and disposed only when the controller
        /// itself is disposed.
        /// </summary>
        private QuadeVanEntities db = new QuadeVanEntities();

        // GET: AGENCIA
        public ActionResult Index()
        {
            return View(db.AGENCIA.ToList());
        }

        // GET: AGENCIA/Details/5
        public ActionResult Details(int? id)
        {
            // A missing id gives 400, and an id with no matching row gives 404; Edit and Delete
            // repeat this pattern.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            AGENCIA aGENCIA = db.AGENCIA.Find(id);
            if (aGENCIA == null)
            {
                return HttpNotFound();
            }
            return View(aGENCIA);
        }

        // GET: AGENCIA/Create
        public ActionResult Create()
        {
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult Create(AgenciaViewModel agencia)
        {
            bool Result = false;
            string Mensaje = "";
            int idAgencia = 0;

            // If model validation fails, nothing is written and the client gets Result false with
            // the required-fields message.
            if (ModelState.IsValid)
            {
                // This short-lived context is separate from the field db and is disposed when the
                // using block ends.
                using (QuadeVanEntities db = new QuadeVanEntities())
                {
                    var newAgencia = new AGENCIA
                    {
                        NOMBRE = agencia.NOMBRE,
                        DIRECCION = agencia.DIRECCION,
                        TELEFONO = agencia.TELEFONO,
                        FECHA_CREACION = DateTime.Now,
                        USUARIO_CREACION = User.Identity.GetUserName()
                    };

                    db.AGENCIA.Add(newAgencia);
                    db.SaveChanges();
                    // The ID is read only after SaveChanges, so any key generated by the store has
                    // already been written back onto the entity.
                    idAgencia = newAgencia.ID;
                    Result = true;
                }
            }
            else
            {
                Result = false;
                Mensaje = "Debe llenar todos los campos requeridos";
            }

            // On failure idAgencia stays 0, so the client should check Result before using the id.
            return new JsonResult { Data = new { Result, Mensaje, idAgencia } };
        }

        // GET: AGENCIA/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            AGENCIA aGENCIA = db.AGENCIA.Find(id);
            if (aGENCIA == null)
            {
                return HttpNotFound();
            }

            return View(aGENCIA);
        }



        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult Edit(AGENCIA agencia)
        {
            bool Result = false;
            string Mensaje = "";
            int idAgencia = 0;

            if (ModelState.IsValid)
            {
                agencia.FECHA_MODIFICACION = DateTime.Now;
                agencia.USUARIO_MODIFICACION = User.Identity.GetUserName();
                // Attaching the posted entity as Modified makes the update write every column from
                // the form values.
                db.Entry(agencia).State = EntityState.Modified;
                // Excluding the creation audit fields keeps their stored values, since the posted
                // entity may not carry them and would otherwise overwrite them.
                db.Entry(agencia).Property(a => a.FECHA_CREACION).IsModified = false;
                db.Entry(agencia).Property(a => a.USUARIO_CREACION).IsModified = false;
                db.SaveChanges();
                Result = true;
            }
            else
            {
                Result = false;
                Mensaje = "Debe llenar todos los campos requeridos";
            }

            // Edit never sets idAgencia, so the response always reports 0.
            return new JsonResult { Data = new { Result, Mensaje, idAgencia } };
        }



        // GET: AGENCIA/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            AGENCIA aGENCIA = db.AGENCIA.Find(id);
            if (aGENCIA == null)
            {
                return HttpNotFound();
            }
            return View(aGENCIA);
        }

        // POST: AGENCIA/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // The record is looked up again at confirmation time, so a row deleted in the meantime
            // gives 404 instead of an exception.
            AGENCIA aGENCIA = db.AGENCIA.Find(id);
            if (aGENCIA == null)
            {
                return HttpNotFound();
            }
            db.AGENCIA.Remove(aGENCIA);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
