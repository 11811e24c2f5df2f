/*
 * Manages pay periods (PERIODO rows located by ID and TIPO_PAGO) for administrators, covering
 * listing, JSON output, creation, editing and removal. Create takes one posted first period and
 * builds the rest of that year's calendar from it: fourteen-day blocks for pay type 1, or halves
 * of each month for pay type 2. Removal through UpdatePeriodo, and the HttpDelete Delete that
 * calls it, first checks seven detail tables for rows tied to the period. DeleteConfirmed removes
 * a period without that check. All actions read and write through the controller's db context,
 * except Create's inserts, which use a context of their own.
 */
using QuadeVan.Models;
using QuadeVan.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using System.Data.Entity;

namespace QuadeVan.Controllers
{
    /// <summary>
    /// The role requirement sits on the class, so it covers every action below, including the JSON
    /// endpoints.
    /// </summary>
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public class PeriodoController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by the actions and released in Dispose.
        /// </summary>
        private QuadeVanEntities db = new QuadeVanEntities();

        // GET: Periodoes

        public ActionResult Index()
        {
            // Loads every period of every pay type, with no filtering or paging.
            return View(db.PERIODO.ToList());
        }

        /// <summary>
        /// Returns all periods flattened for display, wrapped as an object whose Data member holds
        /// one entry per period.
        /// </summary>
        [HttpPost]
        public JsonResult GetPeriodos()
        {
            var data = from p in db.PERIODO
                       select new
                       {
                           // PERIODO concatenates NUMERO and YEAR, the same shape Create gives to
                           // ID. The dates are built as day/month/year with no zero padding, so
                           // single-digit days and months show one digit. ESTADO maps A to Abierto
                           // and C to Cerrado, and any other code is passed through unchanged.
                           ID = p.ID,
                           PERIODO = p.NUMERO + p.YEAR,
                           FECHA_DESDE = p.FECHA_DESDE.Day + "/" + p.FECHA_DESDE.Month + "/" + p.FECHA_DESDE.Year,
                           FECHA_HASTA = p.FECHA_HASTA.Day + "/" + p.FECHA_HASTA.Month + "/" + p.FECHA_HASTA.Year,
                           TIPO_PAGODESC = p.TIPO_PAGO1.DESCRIPCION,
                           TIPO_PAGO = p.TIPO_PAGO,
                           ESTADO = p.ESTADO == "A" ? "Abierto" : p.ESTADO == "C" ? "Cerrado": p.ESTADO,
                           NUMERO = p.NUMERO,
                           YEAR = p.YEAR,
                           DESCRIPCION = p.DESCRIPCION
                       };
            return new JsonResult { Data = new { Data = data.ToList() } };
        }

        /// <summary>
        /// Removes the period identified by id and tipopago only if none of seven detail tables has
        /// a row with that PERIODO and TIPO_PAGO. Otherwise the reply is success false with a
        /// refusal message. If ModelState is invalid, nothing is queried and the reply is success
        /// false with an empty message.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult UpdatePeriodo(string id, int? tipopago)
        {

            bool SUCCESS = false;
            string result = "";


            if (ModelState.IsValid)
            {
                // These queries are deferred; none runs until its Count() below.
                var ahorros = (from e in db.AHORRO_DETALLE where e.PERIODO == id && e.TIPO_PAGO == tipopago select e);

                var aportaciones = (from e in db.APORTACION_DETALLE where e.PERIODO == id && e.TIPO_PAGO == tipopago select e);

                var ayuda_funeral = (from e in db.AYUDA_FUNERAL_DET where e.PERIODO == id && e.TIPO_PAGO == tipopago select e);

                var caja = (from e in db.CAJA_DETALLE where e.PERIODO == id && e.TIPO_PAGO == tipopago select e);

                var aplicacion = (from e in db.APLICACION_AHORRO where e.PERIODO == id && e.TIPO_PAGO == tipopago select e);

                var planilla = (from e in db.PLANILLA where e.PERIODO == id && e.TIPO_PAGO == tipopago select e);

                var prestamo = (from e in db.PRESTAMO_DETALLE where e.PERIODO == id && e.TIPO_PAGO == tipopago select e);

                // Each Count() sends its own query, and the || stops at the first nonzero result,
                // so at most seven queries run before the decision.
                if (ahorros.Count() > 0 || aportaciones.Count() > 0 || ayuda_funeral.Count() > 0 || caja.Count() > 0 || aplicacion.Count()>0 || planilla.Count() > 0 || prestamo.Count()>0)
                {
                    SUCCESS = false;
                    result = "El periodo no puede ser eliminado , ya tiene registros asociados";
                }
                else
                {
                    // First requires a matching period to exist; with none it throws instead of
                    // returning a refusal message.
                    PERIODO per = db.PERIODO.First(e => e.ID == id && e.TIPO_PAGO == tipopago);
                    db.PERIODO.Remove(per);
                    db.SaveChanges();
                    SUCCESS = true;
                }
               

            }
            return new JsonResult { Data = new { success = SUCCESS, message = result } };
        }


        /// <summary>
        /// Stores the posted entity exactly as bound. Unlike Create, there is no duplicate-year
        /// check and no creation user or date is filled in here.
        /// </summary>
        [HttpPost]
        public JsonResult CreatePeriodo(PERIODO periodo)
        {
            bool SUCCESS = false;
            string result = "";

            if (ModelState.IsValid)
            {

                db.PERIODO.Add(periodo);
                db.SaveChanges();
                SUCCESS = true;

            }
            return new JsonResult { Data = new { success = SUCCESS, message = result } };
        }


        /// <summary>
        /// NUM seeds the form with period number 01, and the pay-type list preselects the value
        /// "1".
        /// </summary>
        public ActionResult Create()
        {
            ViewBag.NUM = "01";
            ViewBag.TIPO_PAGO = new SelectList(db.TIPO_PAGO, "ID", "DESCRIPCION","1");
            return View();
        }

        /// <summary>
        /// Saves the posted first period and then generates the rest of the year for pay types 1
        /// and 2. A year that already has any period of the same pay type is refused with a
        /// message. Every generated period copies YEAR, TIPO_PAGO and ESTADO from the posted one.
        /// Each also gets an ID made of its two-digit number followed by the year, the current time
        /// as creation date, and the current user.
        /// </summary>
        [HttpPost]
        public JsonResult Create(PeriodoViewModels pERIODO)
        {
            bool SUCCESS = false;
            string result = "";

            if (ModelState.IsValid)
            {
                // Inserts go through this separate context, released at the end of the block,
                // while the duplicate check below still reads through db.
                using (var context = new QuadeVanEntities())
                {

                    List<PERIODO> Periodos = db.PERIODO.Where(p => p.YEAR == pERIODO.YEAR && p.TIPO_PAGO == pERIODO.TIPO_PAGO).ToList();

                    if(Periodos.Count > 0)
                    {
                        SUCCESS = false;
                        result = "Ya existen periodos con el año " + pERIODO.YEAR;
                    }
                    else
                    {
                        DateTime FECHA;
                        FECHA = pERIODO.FECHA_PAGO;

                        // The posted period keeps its own ID, NUMERO, dates and FECHA_PAGO; only
                        // the creation fields are filled in here.
                        PERIODO per = new PERIODO
                        {
                            ID = pERIODO.ID,
                            NUMERO = pERIODO.NUMERO,
                            YEAR = pERIODO.YEAR,
                            FECHA_DESDE = pERIODO.FECHA_DESDE,
                            FECHA_HASTA = pERIODO.FECHA_HASTA,
                            TIPO_PAGO = pERIODO.TIPO_PAGO,
                            ESTADO = pERIODO.ESTADO,
                            FECHA_CREACION = DateTime.Now,
                            USUARIO_CREACION = User.Identity.GetUserName(),
                            FECHA_PAGO = pERIODO.FECHA_PAGO,
                            DESCRIPCION = pERIODO.DESCRIPCION

                        };

                        context.PERIODO.Add(per);
                        // Each SaveChanges in this method commits its row at once, so if a later
                        // insert throws, the periods saved before it stay stored.
                        context.SaveChanges();

                        // Pay type 1: periods 02 to 26 follow the posted one as consecutive
                        // fourteen-day blocks, 26 periods in all for the year.
                        if (pERIODO.TIPO_PAGO == 1)
                        {
                            int k = 1;
                            DateTime termina = new DateTime();
                            DateTime inicia = new DateTime();

                            string id = "";
                            string descripcion = "";
                            string numero = "";

                            for (int i = 2; i <= 26; i++)
                            {

                                k = i;

                                if (k < 10)
                                {
                                    numero = "0" + k.ToString();
                                }
                                else
                                {
                                    numero = k.ToString();
                                }

                                id = numero + pERIODO.YEAR.ToString();
                                if (i == 2)
                                {
                                    // Chaining starts from the posted period's FECHA_HASTA, and
                                    // each later block starts the day after the previous one ends
                                    // and pays two days before its own end. Example: if the posted
                                    // period ends on day D, period 02 runs D+1 to D+14 and pays on
                                    // D+12. Period 03 runs D+15 to D+28 and pays on D+26, and
                                    // period 26 ends on D+350.
                                    inicia = pERIODO.FECHA_HASTA.AddDays(1);
                                    termina = inicia.AddDays(13);
                                    FECHA = termina.AddDays(-2);
                                }
                                else
                                {
                                    inicia = termina.AddDays(1);
                                    termina = inicia.AddDays(13);
                                    FECHA = termina.AddDays(-2);
                                }

                                // The description reads PP., the two-digit number, a slash and the
                                // year, then "a pagar el" and the pay date as dd/MM/yyyy.
                                descripcion = "PP." + numero + "/" + pERIODO.YEAR + " a pagar el " + FECHA.ToString("dd/MM/yyyy");

                                PERIODO nuevoPeriodo = new PERIODO
                                {
                                    ID = id,
                                    NUMERO = numero,
                                    YEAR = pERIODO.YEAR,
                                    FECHA_DESDE = inicia,
                                    FECHA_HASTA = termina,
                                    TIPO_PAGO = pERIODO.TIPO_PAGO,
                                    ESTADO = pERIODO.ESTADO,
                                    FECHA_CREACION = DateTime.Now,
                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                    FECHA_PAGO = FECHA,
                                    DESCRIPCION = descripcion
                                };

                                context.PERIODO.Add(nuevoPeriodo);
                                context.SaveChanges();

                            }
                        }
                        else if (pERIODO.TIPO_PAGO == 2)
                        {
                            // Pay type 2: each month is split at the 15th, and each period pays on
                            // its own last day. Periods 02 to 24 are generated, 24 in all with the
                            // posted one.
                            int k = 2;
                            DateTime inicia = new DateTime();
                            DateTime FECHA_HASTA = new DateTime();
                            DateTime siguiente = new DateTime();
                            string numero="";
                            string id="";
                            string descripcion="";

                            // k is fixed at 2 here, so numero is always "02".
                            if (k < 10)
                            {
                                numero = "0" + k.ToString();
                            }
                            else
                            {
                                numero = k.ToString();
                            }

                            id = numero + pERIODO.YEAR.ToString();

                            // Period 02 runs from the day after the posted period ends to the last
                            // day of that month. The month end is found as the first of the month,
                            // plus one month, minus one day. For example, a posted period ending
                            // on the 15th gives period 02 from the 16th to whichever of the 28th
                            // to 31st ends that month.
                            inicia = pERIODO.FECHA_HASTA.AddDays(1);

                            siguiente = new DateTime(inicia.Year, inicia.Month, 1);
                            siguiente = siguiente.AddMonths(1);
                            FECHA_HASTA = siguiente.AddDays(-1);

                            FECHA = FECHA_HASTA;

                            descripcion = "PP." + numero + "/" + pERIODO.YEAR + " a pagar el " + FECHA.ToString("dd/MM/yyyy");

                            PERIODO per1 = new PERIODO
                            {
                                ID = id,
                                NUMERO = numero,
                                YEAR = pERIODO.YEAR,
                                FECHA_DESDE = inicia,
                                FECHA_HASTA = FECHA_HASTA,
                                TIPO_PAGO = pERIODO.TIPO_PAGO,
                                ESTADO = pERIODO.ESTADO,
                                FECHA_CREACION = DateTime.Now,
                                USUARIO_CREACION = User.Identity.GetUserName(),
                                FECHA_PAGO = FECHA,
                                DESCRIPCION = descripcion
                            };

                            context.PERIODO.Add(per1);
                            context.SaveChanges();


                            // i takes the values 3, 5 and so on up to 23, so the loop makes eleven
                            // passes. Each pass adds an odd period for the first half of the next
                            // month and an even one for its second half, giving periods 03 to 24.
                            for (int i = k + 1; i <= 24; i = i + 2)
                            {

                                k = i;

                                if (k < 10)
                                {
                                    numero = "0" + k.ToString();

                                }
                                else
                                {
                                    numero = k.ToString();
                                }

                                id = numero + pERIODO.YEAR.ToString();

                                inicia = FECHA_HASTA.AddDays(1);

                                // inicia is always the first of a month here, because the previous
                                // period ended on a month's last day, so this period covers the
                                // 1st to the 15th.
                                FECHA_HASTA = new DateTime(inicia.Year, inicia.Month, 15);
                                FECHA = FECHA_HASTA;

                                descripcion = "PP." + numero + "/" + pERIODO.YEAR + " a pagar el " + FECHA.ToString("dd/MM/yyyy");

                                PERIODO periodoImpar = new PERIODO
                                {
                                    ID = id,
                                    NUMERO = numero,
                                    YEAR = pERIODO.YEAR,
                                    FECHA_DESDE = inicia,
                                    FECHA_HASTA = FECHA_HASTA,
                                    TIPO_PAGO = pERIODO.TIPO_PAGO,
                                    ESTADO = pERIODO.ESTADO,
                                    FECHA_CREACION = DateTime.Now,
                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                    FECHA_PAGO = FECHA,
                                    DESCRIPCION = descripcion
                                };

                                context.PERIODO.Add(periodoImpar);
                                context.SaveChanges();

                                // The even period runs from the 16th to the month's last day,
                                // computed the same way as for period 02.
                                inicia = FECHA_HASTA.AddDays(1);

                                siguiente = new DateTime(inicia.Year, inicia.Month, 1);
                                siguiente = siguiente.AddMonths(1);
                                FECHA_HASTA = siguiente.AddDays(-1);
                                FECHA = FECHA_HASTA;

                                // k becomes i + 1 for the even period; the loop's own step of two
                                // then moves i to the next odd number, so period numbers never
                                // repeat.
                                k = k + 1;

                                if (k < 10)
                                {
                                    numero = "0" + k.ToString();
                                }
                                else
                                {
                                    numero = k.ToString();
                                }

                                id = numero + pERIODO.YEAR.ToString();
                                descripcion = "PP." + numero + "/" + pERIODO.YEAR + " a pagar el " + FECHA.ToString("dd/MM/yyyy");

                                PERIODO periodoPar = new PERIODO
                                {
                                    ID = id,
                                    NUMERO = numero,
                                    YEAR = pERIODO.YEAR,
                                    FECHA_DESDE = inicia,
                                    FECHA_HASTA = FECHA_HASTA,
                                    TIPO_PAGO = pERIODO.TIPO_PAGO,
                                    ESTADO = pERIODO.ESTADO,
                                    FECHA_CREACION = DateTime.Now,
                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                    FECHA_PAGO = FECHA,
                                    DESCRIPCION = descripcion
                                };

                                context.PERIODO.Add(periodoPar);
                                context.SaveChanges();

                            }
                        }

                        // Reached for any pay type; for values other than 1 and 2, only the posted
                        // period was inserted.
                        SUCCESS = true;
                    }

                    
                }
            }

            ViewBag.TIPO_PAGO = new SelectList(db.TIPO_PAGO, "ID", "DESCRIPCION");
            return new JsonResult { Data = new { success = SUCCESS, message = result } };
        }

        /// <summary>
        /// Returns BadRequest only when both id and tipopago are missing; with just one of them
        /// null, the lookup still runs.
        /// </summary>
        public ActionResult Edit(string id, int? tipopago)
        {
            if (id == null && tipopago == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            PERIODO PERIODOS = db.PERIODO.Where(p => p.ID == id && p.TIPO_PAGO == tipopago).FirstOrDefault();
            if (PERIODOS == null)
            {
                return HttpNotFound();
            }
            var viewModel = new PeriodoViewModels
            {
                ID = PERIODOS.ID,
                FECHA_DESDE = PERIODOS.FECHA_DESDE,
                FECHA_HASTA = PERIODOS.FECHA_HASTA,
                FECHA_PAGO = PERIODOS.FECHA_PAGO,
                NUMERO = PERIODOS.NUMERO,
                YEAR = PERIODOS.YEAR,
                DESCRIPCION = PERIODOS.DESCRIPCION,
                ESTADO = PERIODOS.ESTADO
            };

            // The pay-type list holds only the period's own pay type, so the form offers no other
            // type to switch to.
            ViewBag.TIPO_PAGO = new SelectList(db.TIPO_PAGO.Where(x => x.ID == PERIODOS.TIPO_PAGO), "ID", "DESCRIPCION", PERIODOS.TIPO_PAGO);
            ViewBag.ESTADO = PERIODOS.ESTADO;

            return View(viewModel);
        }

        /// <summary>
        /// Attaches the posted entity as a full update located by its key. Columns not excluded
        /// below, such as FECHA_PAGO, DESCRIPCION and ESTADO, are written with whatever the form
        /// posts.
        /// </summary>
        [HttpPost]
        public ActionResult Edit(PERIODO pERIODO)
        {
            bool SUCCESS = true;
            if (ModelState.IsValid)
            {
                db.Entry(pERIODO).State = EntityState.Modified;

                // The whole entity is marked modified, but these columns are then excluded from
                // the update. The number, year, date range and creation date therefore keep their
                // stored values whatever the form posts, and so does the creating user.
                db.Entry(pERIODO).Property(x => x.NUMERO).IsModified = false;
                db.Entry(pERIODO).Property(x => x.YEAR).IsModified = false;
                db.Entry(pERIODO).Property(x => x.FECHA_DESDE).IsModified = false;
                db.Entry(pERIODO).Property(x => x.FECHA_HASTA).IsModified = false;
                db.Entry(pERIODO).Property(x => x.FECHA_CREACION).IsModified = false;
                db.Entry(pERIODO).Property(x => x.USUARIO_CREACION).IsModified = false;

                // The entry is already tracked as Modified, so values set after attaching are
                // still part of the update that SaveChanges sends.
                pERIODO.FECHA_MODIFICACION = DateTime.Now;
                pERIODO.USUARIO_MODIFICACION = User.Identity.GetUserName();
                db.SaveChanges();

                SUCCESS = true;

            }
            else
            {
                SUCCESS = false;
            }
            ViewBag.TIPO_PAGO = new SelectList(db.TIPO_PAGO, "ID", "DESCRIPCION", pERIODO.TIPO_PAGO);


            return new JsonResult { Data = new { success = SUCCESS } };

        }   

        [HttpDelete]
        public void Delete(string id, int tipopago)
        {
            // The period of that pay type is removed as UpdatePeriodo removes it: only when no
            // record is linked to it.
            UpdatePeriodo(id, tipopago);
        }

        
        /// <summary>
        /// Confirmation page. Only a missing id is rejected here, and a period that does not exist
        /// gives HttpNotFound.
        /// </summary>
        public ActionResult Delete(string id, int? tipopago)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find matches the key (ID, TIPO_PAGO) by value, like the other actions.
            PERIODO pERIODO = db.PERIODO.Find(id, tipopago);
            if (pERIODO == null)
            {
                return HttpNotFound();
            }
            return View(pERIODO);
        }

        // POST: PERIODOes/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(string id, int tipopago)
        {
            // Removes the period without the linked-record check that UpdatePeriodo performs, then
            // returns to the list.
            PERIODO pERIODO = db.PERIODO.Find(id, tipopago);
            db.PERIODO.Remove(pERIODO);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Releases the shared db context when the controller is disposed; Create's own context is
        /// already released by its using block.
        /// </summary>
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
