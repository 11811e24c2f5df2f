/*
 * Serves CRUD pages for TIPO_CAMBIO rows, restricted to administrators, with 400 for a missing id
 * and 404 for an unknown one. Create rejects a date whose calendar day already has a row. It
 * inserts through a short-lived context, using a fresh entity that copies only FECHA, COMPRA and
 * VENTA. Edit and Delete use the controller's own context, which is released when the controller
 * is disposed.
 */
using QuadeVan.Models;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;

namespace QuadeVan.Controllers
{
    /// <summary>
    /// Every action requires the Administrador role.
    /// </summary>
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public class TipoCambioController : Controller
    {
        /// <summary>
        /// The controller's own context, used for lookups, edits and deletes.
        /// </summary>
        QuadeVanEntities db = new QuadeVanEntities();

        //
        // GET: /TipoCambio/

        public ActionResult Index()
        {
            return View(db.TIPO_CAMBIO.ToList());
        }

        //
        // GET: /TipoCambio/Details/5

        public ActionResult Details(int? id)
        {
            // A missing id yields 400 before any lookup.
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            TIPO_CAMBIO tIPO_CAMBIO = db.TIPO_CAMBIO.Find(id);
            if (tIPO_CAMBIO == null)
            {
                return HttpNotFound();
            }
            return View(tIPO_CAMBIO);
        }

        //
        // GET: /TipoCambio/Create

        public ActionResult Create()
        {
            return View();
        }



        //
        // POST: /TipoCambio/Create

        [HttpPost]
        public ActionResult Create(TIPO_CAMBIO tIPO_CAMBIO)
        {
            if (ModelState.IsValid)
            {
                // The date parts are compared separately, so a row at any time on the same day
                // counts. Example: rows at 10:00 and 15:30 on one date both match a new entry for
                // that date.
                int mes = tIPO_CAMBIO.FECHA.Month;
                int dia = tIPO_CAMBIO.FECHA.Day;
                int anio = tIPO_CAMBIO.FECHA.Year;

                int existentes = (from t in db.TIPO_CAMBIO where t.FECHA.Year == anio && t.FECHA.Month == mes && t.FECHA.Day == dia select t.ID).Count();
                
                if (existentes > 0)
                {
                    // The error is added under the key exist, and the form is shown again with
                    // nothing saved.
                    ModelState.AddModelError("exist", "Ya existe un tipo de cambio para esta fecha");
                    return View(tIPO_CAMBIO);
                }

                // A separate context performs the insert. The using block disposes it even though
                // the method returns from inside it.
                using (QuadeVanEntities dbc = new QuadeVanEntities())
                {

                    // Only FECHA, COMPRA and VENTA are copied. Every other posted value, ID
                    // included, is dropped.
                    TIPO_CAMBIO tipoData = new TIPO_CAMBIO
                    {
                        FECHA = tIPO_CAMBIO.FECHA,
                        COMPRA = tIPO_CAMBIO.COMPRA,
                        VENTA = tIPO_CAMBIO.VENTA
                    };

                    dbc.TIPO_CAMBIO.Add(tipoData);
                    dbc.SaveChanges();

                    return RedirectToAction("Index");
                }
            }

            return View(tIPO_CAMBIO);
        }

        //
        // GET: /TipoCambio/Edit/5

        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            TIPO_CAMBIO tIPO_CAMBIO = db.TIPO_CAMBIO.Find(id);
            if (tIPO_CAMBIO == null)
            {
                return HttpNotFound();
            }
            return View(tIPO_CAMBIO);
        }

        //
        // POST: /TipoCambio/Edit/5

        [HttpPost]
        public ActionResult Edit([Bind(Include = "ID,FECHA,COMPRA,VENTA")] TIPO_CAMBIO tIPO_CAMBIO)
        {
            if (ModelState.IsValid)
            {
                // Bind admits only ID, FECHA, COMPRA and VENTA. The detached entity, once marked
                // Modified, overwrites the stored row with those values.
                db.Entry(tIPO_CAMBIO).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(tIPO_CAMBIO);
        }

        //
        // GET: /TipoCambio/Delete/5

        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            TIPO_CAMBIO tIPO_CAMBIO = db.TIPO_CAMBIO.Find(id);
            if (tIPO_CAMBIO == null)
            {
                return HttpNotFound();
            }
            return View(tIPO_CAMBIO);
        }

        //
        // POST: /TipoCambio/Delete/5

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int? id)
        {
            // Serves the POST to Delete. The row is removed and the user is redirected to Index.
            TIPO_CAMBIO tIPO_CAMBIO = db.TIPO_CAMBIO.Find(id);
            db.TIPO_CAMBIO.Remove(tIPO_CAMBIO);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // The controller's context is released only on explicit disposal.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
