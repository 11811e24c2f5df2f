/*
 * Serves the administrator pages that list, show, create, edit and delete a member's
 * beneficiaries, and registers a new member together with that member's beneficiaries in one
 * request. Reads, dropdown lists and the delete go through the controller-wide context db, while
 * every insert or update in the JSON actions runs in its own short-lived context and is committed
 * with one SaveChanges. Create and Edit check each posted row against the member's stored rows by
 * beneficiary type: a count limit and a PORCENTAJE ceiling of 100 for type 1, a count of type 2
 * rows with PARENTESCO 2, and a count of type 3 rows. The JSON actions report their outcome
 * through a flag and a message in the returned object, so the calling page must read that object;
 * ModelState errors added along the way are not sent back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Models;
using QuadeVan.Models.LogicaNegocio;
using QuadeVan.Models.ViewModels;
using Microsoft.AspNet.Identity;

namespace QuadeVan.Controllers
{
    /// <summary>
    /// The Roles value names the Administrador role for every action in this controller, the GET
    /// pages and the JSON posts alike.
    /// </summary>
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public class BeneficiariosController : Controller
    {
        /// <summary>
        /// Shared context for the controller's lifetime: used for lookups, counts, dropdown lists
        /// and the delete, and disposed in Dispose.
        /// </summary>
        private QuadeVanEntities db = new QuadeVanEntities();
        /// <summary>
        /// Only its Cedula method is used here; in Create, a return value of "IGUAL" blocks the
        /// save and reports that the cedula already exists.
        /// </summary>
        private SolicitudLogic solped = new SolicitudLogic();
        private List<TIPO_PAGO> _tipoPagoList = new List<TIPO_PAGO>();

        /// <summary>
        /// MVC builds a new controller for each request, so this TIPO_PAGO query runs on every
        /// request, whichever action is called, and fills ViewBag.TipoPagoList before the action
        /// starts.
        /// </summary>
        public BeneficiariosController()
        {
            _tipoPagoList = db.TIPO_PAGO.ToList();
            ViewBag.TipoPagoList = _tipoPagoList;
        }
        // GET: Beneficiarios
        public ActionResult Index()
        {
            // The Index model is every PERSONA row, loaded in full with no filter or paging.
            return View(db.PERSONA.ToList());
        }
        // GET: Beneficiarios
        public ActionResult BeneficiarioSocio(int? id)
        {
            // The query is deferred until ToList at the return; the three Include calls load the
            // parentesco, person and type rows in the same query so the view can show their
            // descriptions without further queries.
            var beneficiarios = db.BENEFICIARIOS.Where(x => x.SOCIO == id)
                .Include(b => b.PARENTESCO1)
                .Include(b => b.PERSONA)
                .Include(b => b.TIPO_BENEFICIARIO1);
            // DatoSocio is the member's NOMBRES, or null when no PERSONA has this id.
            var DatoSocio = db.PERSONA.Where(x => x.ID == id).Select(s => s.NOMBRES).FirstOrDefault();
            ViewBag.PARENTESCO = new SelectList(db.PARENTESCO, "ID", "DESCRIPCION");
            // This dropdown holds only the one person with this id, so the form's SOCIO field can
            // only take that member.
            ViewBag.SOCIO = new SelectList(db.PERSONA.Where(x => x.ID == id), "ID", "NOMBRES");
            ViewBag.TIPO_BENEFICIARIO = new SelectList(db.TIPO_BENEFICIARIO, "ID", "DESCRIPCION");
            ViewBag.DatoSocio = DatoSocio;
            return View(beneficiarios.ToList());
        }

        // GET: Beneficiarios/Details/5
        public ActionResult Details(int? id)
        {
            // A missing id gives 400 Bad Request; an id with no matching row gives 404.
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            BENEFICIARIOS beneficiarios = db.BENEFICIARIOS.Find(id);
            if (beneficiarios == null)
            {
                return HttpNotFound();
            }
            return View(beneficiarios);
        }
        // GET: Beneficiarios/Create 
        public ActionResult Create(int? id)
        {
            // Same lookups as BeneficiarioSocio: the member's name and a one-entry SOCIO dropdown;
            // the form view gets no model.
            var personanom = db.PERSONA.Where(x => x.ID == id).Select(s => s.NOMBRES).FirstOrDefault();
            ViewBag.PARENTESCO = new SelectList(db.PARENTESCO, "ID", "DESCRIPCION");
            ViewBag.SOCIO = new SelectList(db.PERSONA.Where(x => x.ID == id), "ID", "NOMBRES");
            ViewBag.TIPO_BENEFICIARIO = new SelectList(db.TIPO_BENEFICIARIO, "ID", "DESCRIPCION");
            ViewBag.DatoSocio = personanom;
            return View();
        }
        // POST: Beneficiarios/Create
        [HttpPost]
        public JsonResult Create(BENEFICIARIOS beneficiarios)
        {
            // maximo is the ceiling for the summed PORCENTAJE of one member's type 1 rows, new row
            // included.
            int maximo = 100;
            bool guardar = false;
            string mensaje = "";
            // socio stays 0 unless a row is saved; the client receives it in the JSON to know
            // which member was updated.
            int socio = 0;
            // An invalid model skips every count, percentage and cedula check and returns the
            // fixed message at the end.
            if (ModelState.IsValid)
            {
                decimal? suma;
                suma = null;
                // All three counts are taken once, before the type branch, and count only rows of
                // the posted SOCIO; cantHijos counts only type 2 rows whose PARENTESCO is 2.
                int cantAhorro = db.BENEFICIARIOS.Where(b => b.TIPO_BENEFICIARIO == 1 && b.SOCIO == beneficiarios.SOCIO).Select(b => b.ID).Count();
                int cantHijos = db.BENEFICIARIOS.Where(b => b.TIPO_BENEFICIARIO == 2 && b.SOCIO == beneficiarios.SOCIO && b.PARENTESCO == 2).Select(b => b.ID).Count();
                int cantFallecimiento = db.BENEFICIARIOS.Where(b => b.TIPO_BENEFICIARIO == 3 && b.SOCIO == beneficiarios.SOCIO).Select(b => b.ID).Count();
                // Setting suma to 0 when the member has no type 1 rows keeps it non-null; under
                // lifted decimal? arithmetic a null sum would make the comparison below false and
                // skip the limit.
                if (cantAhorro > 0)
                {
                    suma = db.BENEFICIARIOS.Where(b => b.TIPO_BENEFICIARIO == 1 && b.SOCIO == beneficiarios.SOCIO).Select(b => b.PORCENTAJE).Sum();

                }
                else
                {
                    suma = 0;
                }
                if (beneficiarios.TIPO_BENEFICIARIO == 1)
                {
                    // Example: with two stored type 1 rows, 2 + 1 = 3 is not over 3 and passes;
                    // with three stored, 3 + 1 = 4 is rejected.
                    if ((cantAhorro + 1) > 3)
                    {
                        guardar = false;
                        mensaje = "El Socio ya tiene 3 beneficiarios de ahorro";
                        ModelState.AddModelError("Valid_cantBene", "El Socio ya tiene 3 beneficiarios de ahorro");
                    }
                    else
                    {
                        // Example: stored rows of 50 and 30 give suma 80; a new 20 reaches exactly
                        // 100 and is accepted, while a new 25 gives 105 and is rejected.
                        if ((suma + beneficiarios.PORCENTAJE) > maximo)
                        {
                            ModelState.AddModelError("Valid_Porcent", "La sumatoria de los porcentaje de los beneficiarios sobre pasa el 100%");
                            guardar = false;
                            mensaje = "La sumatoria de los porcentaje de los beneficiarios sobre pasa el 100%";
                        }
                        else
                        {
                            // The cedula is checked only after both limits pass, so a duplicate is
                            // reported only when the count and the percentage are within bounds.
                            if (solped.Cedula(beneficiarios.CEDULA, beneficiarios.TIPO_BENEFICIARIO) =="IGUAL")
                            {
                                ModelState.AddModelError("Valid_cedula", "La cedula ya existe");
                                guardar = false;
                                mensaje = "La cedula ya existe";
                            }
                            else
                            {
                                // The new row is written through a separate context that is
                                // disposed right after SaveChanges, so db never tracks it.
                                using (QuadeVanEntities aqui = new QuadeVanEntities())
                                {
                                    // Only the listed properties are copied from the posted
                                    // object; FECHA_CREACION and USUARIO_CREACION come from the
                                    // server clock and the signed-in user's name, not from the
                                    // form.
                                    BENEFICIARIOS beneficiario = new BENEFICIARIOS
                                    {
                                        SOCIO = beneficiarios.SOCIO,
                                        NOMBRE = beneficiarios.NOMBRE,
                                        CEDULA = beneficiarios.CEDULA,
                                        FECHA_NACIMIENTO = beneficiarios.FECHA_NACIMIENTO,
                                        DIRECCION = beneficiarios.DIRECCION,
                                        PORCENTAJE = beneficiarios.PORCENTAJE,
                                        TIPO_BENEFICIARIO = beneficiarios.TIPO_BENEFICIARIO,
                                        PARENTESCO = beneficiarios.PARENTESCO,                          
                                        FECHA_CREACION = DateTime.Now,
                                        USUARIO_CREACION = User.Identity.GetUserName()
                                    };
                                    aqui.BENEFICIARIOS.Add(beneficiario);
                                    aqui.SaveChanges();
                                    // After SaveChanges the saved entity's SOCIO is read back for
                                    // the response.
                                    socio = beneficiario.SOCIO;
                                    guardar = true;
                                }
                            }
                        }
                    }
                }
                else if (beneficiarios.TIPO_BENEFICIARIO == 2)
                {
                    // Example: four stored PARENTESCO 2 rows plus the new one make 5 and pass; a
                    // sixth is rejected. Type 2 rows with another PARENTESCO are not counted, and
                    // this branch has no percentage check.
                    if ((cantHijos + 1) > 5)
                    {
                        ModelState.AddModelError("Valid_cantBene", "El Socio ya tiene 5 hijos registrados");
                        guardar = false;
                        mensaje = "El socio ya tiene 5 hijos registrados";
                    }
                    else
                    {
                        // The cedula check runs only once the count limit has passed, the same
                        // order as for type 1.
                        if (solped.Cedula(beneficiarios.CEDULA, beneficiarios.TIPO_BENEFICIARIO) == "IGUAL")
                        {
                            ModelState.AddModelError("Valid_cedula", "La cedula ya existe");
                            guardar = false;
                            mensaje = "La cedula ya existe";
                        }
                        else
                        {
                            using (QuadeVanEntities aqui = new QuadeVanEntities())
                            {
                                BENEFICIARIOS beneficiario = new BENEFICIARIOS
                                {
                                    SOCIO = beneficiarios.SOCIO,
                                    NOMBRE = beneficiarios.NOMBRE,
                                    CEDULA = beneficiarios.CEDULA,
                                    FECHA_NACIMIENTO = beneficiarios.FECHA_NACIMIENTO,
                                    DIRECCION = beneficiarios.DIRECCION,
                                    PORCENTAJE = beneficiarios.PORCENTAJE,
                                    TIPO_BENEFICIARIO = beneficiarios.TIPO_BENEFICIARIO,
                                    PARENTESCO = beneficiarios.PARENTESCO,
                                    FECHA_CREACION = DateTime.Now,
                                    USUARIO_CREACION = User.Identity.GetUserName()
                                };
                                aqui.BENEFICIARIOS.Add(beneficiario);
                                aqui.SaveChanges();
                                socio = beneficiario.SOCIO;
                                guardar = true;
                            }
                        }
                    }
                }
                else if (beneficiarios.TIPO_BENEFICIARIO == 3)
                {
                    // Type 3 allows a single row per member: any stored type 3 row rejects the new
                    // one before the cedula is checked.
                    if (cantFallecimiento >= 1)
                    {
                        ModelState.AddModelError("Valid_cantBene", "El Socio ya tiene registrado un beneficiario en caso de fallecimiento");
                        guardar = false;
                        mensaje = "El Socio ya tiene registrado un beneficiario en caso de fallecimiento";
                    }
                    else
                    {
                        if (solped.Cedula(beneficiarios.CEDULA, beneficiarios.TIPO_BENEFICIARIO) == "IGUAL")
                        {
                            ModelState.AddModelError("Valid_cedula", "La cedula ya existe");
                            guardar = false;
                            mensaje = "La cedula ya existe";
                        }
                        else
                        {
                            using (QuadeVanEntities aqui = new QuadeVanEntities())
                            {
                                BENEFICIARIOS beneficiario = new BENEFICIARIOS
                                {
                                    SOCIO = beneficiarios.SOCIO,
                                    NOMBRE = beneficiarios.NOMBRE,
                                    CEDULA = beneficiarios.CEDULA,
                                    FECHA_NACIMIENTO = beneficiarios.FECHA_NACIMIENTO,
                                    DIRECCION = beneficiarios.DIRECCION,
                                    PORCENTAJE = beneficiarios.PORCENTAJE,
                                    TIPO_BENEFICIARIO = beneficiarios.TIPO_BENEFICIARIO,
                                    FECHA_CREACION = DateTime.Now,
                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                    PARENTESCO = beneficiarios.PARENTESCO
                                };
                                aqui.BENEFICIARIOS.Add(beneficiario);
                                aqui.SaveChanges();
                                socio = beneficiario.SOCIO;
                                guardar = true;
                            }
                        }
                    }
                }
                else
                {
                    // Any TIPO_BENEFICIARIO other than 1, 2 or 3 is saved with no count,
                    // percentage or cedula check.
                    using (QuadeVanEntities aqui = new QuadeVanEntities())
                    {
                        BENEFICIARIOS beneficiario = new BENEFICIARIOS
                        {
                            SOCIO = beneficiarios.SOCIO,
                            NOMBRE = beneficiarios.NOMBRE,
                            CEDULA = beneficiarios.CEDULA,
                            FECHA_NACIMIENTO = beneficiarios.FECHA_NACIMIENTO,
                            DIRECCION = beneficiarios.DIRECCION,
                            PORCENTAJE = beneficiarios.PORCENTAJE,
                            TIPO_BENEFICIARIO = beneficiarios.TIPO_BENEFICIARIO,
                            FECHA_CREACION = DateTime.Now,
                            USUARIO_CREACION = User.Identity.GetUserName(),
                            PARENTESCO = beneficiarios.PARENTESCO
                        };
                        aqui.BENEFICIARIOS.Add(beneficiario);
                        aqui.SaveChanges();
                        socio = beneficiario.SOCIO;
                        guardar = true;
                    }
                }

            }
            else
            {
                // Any binding or validation failure yields this one message, whichever field
                // failed.
                guardar = false;
                mensaje = "Debe llenar todos los campos requeridos";
            }
            ViewBag.PARENTESCO = new SelectList(db.PARENTESCO, "ID", "DESCRIPCION", beneficiarios.PARENTESCO);
            ViewBag.SOCIO = new SelectList(db.PERSONA.Where(x => x.ID == beneficiarios.SOCIO), "ID", "NOMBRES", beneficiarios.SOCIO);
            ViewBag.TIPO_BENEFICIARIO = new SelectList(db.TIPO_BENEFICIARIO, "ID", "DESCRIPCION", beneficiarios.TIPO_BENEFICIARIO);
            // The response shape is the same on every path: success, mensaje and socio; mensaje is
            // empty after a save and socio is 0 after a refusal.
            return new JsonResult
            {
                Data = new
                {
                    success = guardar,
                    mensaje = mensaje,
                    socio = socio
                }
            };
        }
        // GET: Beneficiarios/Edit/5
        public ActionResult Edit(int? id)
        {
            // Same 400 and 404 handling as Details; unlike Create, the SOCIO dropdown lists every
            // PERSONA with the current member selected.
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            BENEFICIARIOS beneficiarios = db.BENEFICIARIOS.Find(id);
            if (beneficiarios == null)
            {
                return HttpNotFound();
            }
            ViewBag.PARENTESCO = new SelectList(db.PARENTESCO, "ID", "DESCRIPCION", beneficiarios.PARENTESCO);
            ViewBag.SOCIO = new SelectList(db.PERSONA, "ID", "NOMBRES", beneficiarios.SOCIO);
            ViewBag.TIPO_BENEFICIARIO = new SelectList(db.TIPO_BENEFICIARIO, "ID", "DESCRIPCION", beneficiarios.TIPO_BENEFICIARIO);
            return View(beneficiarios);
        }
        // POST: Beneficiarios/Edit/5
        [HttpPost]
        public JsonResult Edit(BENEFICIARIOS beneficiarios)
        {
            // Same response variables as Create; they keep their starting values on any path that
            // does not save.
            int maximo = 100;
            bool guardar = false;
            string mensaje = "";
            int socio = 0;
            if (ModelState.IsValid)
            {
                decimal? suma;
                suma = null;
                decimal? porcentajeAnterior;
                porcentajeAnterior = null;
                // cantAnterior is 1 when the row being edited is already stored as a type 1 row of
                // this member, else 0; it keeps the edited row from counting against itself.
                int cantAhorro = db.BENEFICIARIOS.Where(b => b.TIPO_BENEFICIARIO == 1 && b.SOCIO == beneficiarios.SOCIO).Select(b => b.ID).Count();
                int cantAnterior = db.BENEFICIARIOS.Where(b => b.TIPO_BENEFICIARIO == 1 && b.SOCIO == beneficiarios.SOCIO && b.ID == beneficiarios.ID).Select(b => b.ID).Count();
                int cantHijos = db.BENEFICIARIOS.Where(b => b.TIPO_BENEFICIARIO == 2 && b.SOCIO == beneficiarios.SOCIO && b.PARENTESCO == 2).Select(b => b.ID).Count();
                int cantFallecimiento = db.BENEFICIARIOS.Where(b => b.TIPO_BENEFICIARIO == 3 && b.SOCIO == beneficiarios.SOCIO).Select(b => b.ID).Count();
                // When the edited row is already type 1, suma becomes the member's total minus
                // that row's stored percentage. Example: stored 40, 30 and 20 (total 90), editing
                // the 30 row: suma is 60, so a new value of 50 gives 110 and is rejected, while 40
                // gives 100 and is accepted.
                if (cantAnterior > 0)
                {
                    suma = db.BENEFICIARIOS.Where(b => b.TIPO_BENEFICIARIO == 1 && b.SOCIO == beneficiarios.SOCIO).Select(b => b.PORCENTAJE).Sum();
                    porcentajeAnterior = db.BENEFICIARIOS.Where(b => b.TIPO_BENEFICIARIO == 1 && b.SOCIO == beneficiarios.SOCIO && b.ID == beneficiarios.ID).Select(b => b.PORCENTAJE).Sum();
                    if (porcentajeAnterior > 0)
                    {
                        suma = suma - porcentajeAnterior;
                    }

                }
                else
                {
                    // Otherwise the edited row does not yet count toward type 1, so the full total
                    // is used; ?? 0 turns the null sum of an empty set into 0.
                    suma = db.BENEFICIARIOS.Where(b => b.TIPO_BENEFICIARIO == 1 && b.SOCIO == beneficiarios.SOCIO).Select(b => b.PORCENTAJE).Sum() ?? 0;
                }

                // A posted type outside 1 to 3 matches no branch: nothing is saved and the
                // response carries success false with an empty message.
                if (beneficiarios.TIPO_BENEFICIARIO == 1)
                {
                    // Example: three type 1 rows with the edited one among them gives 3 - 1 + 1 =
                    // 3 and is allowed; a row moving from another type into a full set gives 3 - 0
                    // + 1 = 4 and is rejected.
                    if ((cantAhorro - cantAnterior + 1) > 3)
                    {
                        guardar = false;
                        mensaje = "El Socio ya tiene 3 beneficiarios de ahorro";
                        ModelState.AddModelError("Valid_cantBene", "El Socio ya tiene 3 beneficiarios de ahorro");
                    }
                    else
                    {
                        if ((suma + beneficiarios.PORCENTAJE) > maximo)
                        {
                            ModelState.AddModelError("Valid_Porcent", "La sumatoria de los porcentaje de los beneficiarios sobre pasa el 100%");
                            guardar = false;
                            mensaje = "La sumatoria de los porcentaje de los beneficiarios sobre pasa el 100%";
                        }
                        else
                        {
                            // The posted object is attached to a fresh context and marked
                            // Modified, so SaveChanges updates every mapped column from the posted
                            // values, not only the changed ones; a field the form does not post is
                            // written with whatever the model binder left in it.
                            using (QuadeVanEntities aqui = new QuadeVanEntities())
                            {
                                beneficiarios.FECHA_MODIFICACION = DateTime.Now;
                                aqui.Entry(beneficiarios).State = EntityState.Modified;
                                aqui.SaveChanges();
                                // SOCIO comes from the posted object, so the response names the
                                // member the row is saved under.
                                socio = beneficiarios.SOCIO;
                                guardar = true;
                            }
                        }
                    }
                }
                else if (beneficiarios.TIPO_BENEFICIARIO == 2)
                {
                    // This compares the stored count alone, without adding the edited row: the
                    // update is refused only when more than five type 2 rows with PARENTESCO 2 are
                    // already stored.
                    if (cantHijos > 5)
                    {
                        ModelState.AddModelError("Valid_cantBene", "El Socio ya tiene 5 hijos registrados");
                        guardar = false;
                        mensaje = "El socio ya tiene 5 hijos registrados";
                    }
                    else
                    {
                        using (QuadeVanEntities aqui = new QuadeVanEntities())
                        {
                            beneficiarios.FECHA_MODIFICACION = DateTime.Now;
                            aqui.Entry(beneficiarios).State = EntityState.Modified;
                            aqui.SaveChanges();
                            socio = beneficiarios.SOCIO;
                            guardar = true;
                        }
                    }
                }
                else if (beneficiarios.TIPO_BENEFICIARIO == 3)
                {
                    // Refused only when two or more type 3 rows are already stored for the member;
                    // with exactly one, which may be the edited row, the update goes ahead.
                    if (cantFallecimiento > 1)
                    {
                        ModelState.AddModelError("Valid_cantBene", "El Socio ya tiene registrado un beneficiario en caso de fallecimiento");
                        guardar = false;
                        mensaje = "El Socio ya tiene registrado un beneficiario en caso de fallecimiento";
                    }
                    else
                    {
                        using (QuadeVanEntities aqui = new QuadeVanEntities())
                        {
                            beneficiarios.FECHA_MODIFICACION = DateTime.Now;
                            aqui.Entry(beneficiarios).State = EntityState.Modified;
                            aqui.SaveChanges();
                            socio = beneficiarios.SOCIO;
                            guardar = true;
                        }
                    }
                }
            }
            else
            {
                guardar = false;
                // Same fixed message as Create when the posted model fails validation.
                mensaje = "Debe llenar todos los campos requeridos";
            }
            ViewBag.PARENTESCO = new SelectList(db.PARENTESCO, "ID", "DESCRIPCION", beneficiarios.PARENTESCO);
            ViewBag.SOCIO = new SelectList(db.PERSONA, "ID", "NOMBRES", beneficiarios.SOCIO);
            ViewBag.TIPO_BENEFICIARIO = new SelectList(db.TIPO_BENEFICIARIO, "ID", "DESCRIPCION", beneficiarios.TIPO_BENEFICIARIO);
            // Same JSON shape as Create: success, mensaje and socio.
            return new JsonResult
            {
                Data = new
                {
                    success = guardar,
                    mensaje = mensaje,
                    socio = socio
                }
            };
        }
        // GET: Beneficiarios/Delete/5
        public ActionResult Delete(int? id)
        {
            // Shows the confirmation page for an existing row, with the same 400 and 404 handling
            // as Details.
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            BENEFICIARIOS beneficiarios = db.BENEFICIARIOS.Find(id);
            if (beneficiarios == null)
            {
                return HttpNotFound();
            }
            return View(beneficiarios);
        }

        // POST: Beneficiarios/Delete/5
        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            // The confirmed delete runs through db and then returns to Index, not to the member's
            // beneficiary list.
            BENEFICIARIOS beneficiarios = db.BENEFICIARIOS.Find(id);
            db.BENEFICIARIOS.Remove(beneficiarios);
            db.SaveChanges();
            return RedirectToAction("Index");
        }
        /// <summary>
        /// Disposes the shared context when MVC disposes the controller after the request; the
        /// short-lived contexts are disposed by their own using blocks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        // GET: Beneficiarios/Beneficiarios
        public ActionResult Beneficiarios(int? socio)
        {
            // Only passes the member number on to the view as SocioNo; no query runs here.
            ViewBag.SocioNo = socio;
            return View();
        }

        /// <summary>
        /// Registers a new PERSONA with all posted beneficiaries in a single insert; the outcome is
        /// returned as CrearUsuario and Mensaje.
        /// </summary>
        [HttpPost]
        public JsonResult SaveBeneficiarios(BeneficiariosViewModel Bene)
        {
            int maximo = 100;
            bool guardar = false;
            string Mensaje = "";
            if (ModelState.IsValid)
            {
                // The two posted lists are merged into Beneficiario, a null list counting as
                // empty, so ordinary and funeral rows are summed and saved together below.
                Bene.Beneficiario = (Bene.Beneficiario ?? new List<BENEFICIARIOS>()).Concat(Bene.BeneficiarioFuneral ?? new List<BENEFICIARIOS>()).ToList();
                // Both CEDULA and NO_EMPLEADO must be non-empty to go on; otherwise only a
                // ModelState error is added and Mensaje stays empty.
                if (!string.IsNullOrEmpty(Bene.CEDULA) && !string.IsNullOrEmpty(Bene.NO_EMPLEADO))
                {
                    // Each lookup returns the stored value of a matching PERSONA, or null when no
                    // person has it; the branches below compare the stored values with the posted
                    // ones before inserting.
                    string cedulaExistente = db.PERSONA.Where(x => x.CEDULA == Bene.CEDULA).Select(p => p.CEDULA).FirstOrDefault();
                    string empleadoExistente = db.PERSONA.Where(x => x.NO_EMPLEADO == Bene.NO_EMPLEADO).Select(p => p.NO_EMPLEADO).FirstOrDefault();
                    if (!string.IsNullOrEmpty(cedulaExistente))
                    {
                        if (cedulaExistente != Bene.CEDULA)
                        {
                            if (!string.IsNullOrEmpty(empleadoExistente))
                            {
                                if (empleadoExistente != Bene.NO_EMPLEADO)
                                {
                                    // Only type 1 rows add to suma; funeral and other types are
                                    // left out. Example: type 1 rows of 60 and 50 give 110, which
                                    // is over maximo and rejected.
                                    decimal? suma = 0;

                                    foreach (var beneficiario in Bene.Beneficiario)
                                    {
                                        if (beneficiario.TIPO_BENEFICIARIO == 1)
                                        {
                                            suma = beneficiario.PORCENTAJE + suma;
                                        }
                                    }

                                    if (suma > maximo)
                                    {
                                        guardar = false;
                                        Mensaje = "La sumatoria de los porcentajes no puede exceder del 100%";
                                    }
                                    else
                                    {
                                        using (QuadeVanEntities aqui = new QuadeVanEntities())
                                        {
                                            PERSONA persona = new PERSONA
                                            {
                                                NO_EMPLEADO = Bene.NO_EMPLEADO,
                                                CEDULA = Bene.CEDULA,
                                                NOMBRES = Bene.NOMBRES,
                                                ESTADO = Bene.ESTADO,
                                                SEXO = Bene.SEXO,
                                                FECHA_INGRESO = Bene.FECHA_INGRESO,
                                                CUENTA_BANCARIA = Bene.CUENTA_BANCARIA,
                                                CUOTA_AHORRO = Bene.CUOTA_AHORRO,
                                                SALARIO = Bene.SALARIO,
                                                DIRECCION = Bene.DIRECCION,
                                                DEPARTAMENTO = Bene.DEPARTAMENTO,
                                                MUNICIPIO = Bene.MUNICIPIO,
                                                CELULAR = Bene.CELULAR,
                                                TELEFONO = Bene.TELEFONO,
                                                ESTADO_CIVIL = Bene.ESTADO_CIVIL,
                                                TIPO_PAGO = Bene.TIPO_PAGO,
                                                AGENCIA = Bene.AGENCIA,
                                            };
                                            // The beneficiaries are added to the new person's
                                            // collection, so the single SaveChanges inserts the
                                            // person and its rows together and links each row to
                                            // that person.
                                            foreach (var beneficiario in Bene.Beneficiario)
                                            {
                                                persona.BENEFICIARIOS.Add(beneficiario);
                                            }
                                            aqui.PERSONA.Add(persona);
                                            aqui.SaveChanges();
                                            guardar = true;
                                        }
                                    }

                                }
                                else
                                {
                                    // Reached when the stored employee number equals the posted
                                    // one.
                                    ModelState.AddModelError("Valid_empleado", "Ya existe el numero de empleado");
                                    guardar = false;
                                    Mensaje = "Ya existe el numero de empleado";
                                }
                            }
                        }
                        else
                        {
                            // Reached when the stored cedula equals the posted one.
                            ModelState.AddModelError("Valid_Cedula", "Ya existe el numero de cedula");
                            guardar = false;
                            Mensaje = "Ya existe el numero de cedula";
                        }
                    }
                    else if (!string.IsNullOrEmpty(empleadoExistente))
                    {
                        if (empleadoExistente != Bene.NO_EMPLEADO)
                        {
                            // Same type 1 percentage total as above, taken over the merged list.
                            decimal? suma = 0;

                            foreach (var beneficiario in Bene.Beneficiario)
                            {
                                if (beneficiario.TIPO_BENEFICIARIO == 1)
                                {
                                    suma = beneficiario.PORCENTAJE + suma;
                                }
                            }

                            if (suma > maximo)
                            {
                                guardar = false;
                                Mensaje = "La sumatoria de los porcentajes no puede exceder del 100%";
                            }
                            else
                            {
                                using (QuadeVanEntities aqui = new QuadeVanEntities())
                                {
                                    PERSONA persona = new PERSONA
                                    {
                                        NO_EMPLEADO = Bene.NO_EMPLEADO,
                                        CEDULA = Bene.CEDULA,
                                        NOMBRES = Bene.NOMBRES,
                                        ESTADO = Bene.ESTADO,
                                        SEXO = Bene.SEXO,
                                        FECHA_INGRESO = Bene.FECHA_INGRESO,
                                        CUENTA_BANCARIA = Bene.CUENTA_BANCARIA,
                                        CUOTA_AHORRO = Bene.CUOTA_AHORRO,
                                        SALARIO = Bene.SALARIO,
                                        DIRECCION = Bene.DIRECCION,
                                        DEPARTAMENTO = Bene.DEPARTAMENTO,
                                        MUNICIPIO = Bene.MUNICIPIO,
                                        CELULAR = Bene.CELULAR,
                                        TELEFONO = Bene.TELEFONO,
                                        ESTADO_CIVIL = Bene.ESTADO_CIVIL,
                                        TIPO_PAGO = Bene.TIPO_PAGO,
                                        AGENCIA = Bene.AGENCIA,
                                    };
                                    // Same insert as above: the person and its beneficiaries go in
                                    // with one SaveChanges.
                                    foreach (var beneficiario in Bene.Beneficiario)
                                    {
                                        persona.BENEFICIARIOS.Add(beneficiario);
                                    }
                                    aqui.PERSONA.Add(persona);
                                    aqui.SaveChanges();
                                    guardar = true;
                                }
                            }
                        }
                        else
                        {
                            ModelState.AddModelError("Valid_empleado", "Ya existe el numero de empleado");
                            guardar = false;
                            Mensaje = "Ya existe el numero de empleado";
                        }
                    }
                    else
                    {
                        // Neither the cedula nor the employee number is stored yet, so only the
                        // percentage limit stands between the request and the insert.
                        decimal? suma = 0;

                        foreach (var beneficiario in Bene.Beneficiario)
                        {
                            if (beneficiario.TIPO_BENEFICIARIO == 1)
                            {
                                suma = beneficiario.PORCENTAJE + suma;
                            }
                        }

                        if (suma > maximo)
                        {
                            guardar = false;
                            Mensaje = "La sumatoria de los porcentajes no puede exceder del 100%";
                        }
                        else
                        {
                            using (QuadeVanEntities aqui = new QuadeVanEntities())
                            {
                                PERSONA persona = new PERSONA
                                {
                                    NO_EMPLEADO = Bene.NO_EMPLEADO,
                                    CEDULA = Bene.CEDULA,
                                    NOMBRES = Bene.NOMBRES,
                                    ESTADO = Bene.ESTADO,
                                    SEXO = Bene.SEXO,
                                    FECHA_INGRESO = Bene.FECHA_INGRESO,
                                    CUENTA_BANCARIA = Bene.CUENTA_BANCARIA,
                                    CUOTA_AHORRO = Bene.CUOTA_AHORRO,
                                    SALARIO = Bene.SALARIO,
                                    DIRECCION = Bene.DIRECCION,
                                    DEPARTAMENTO = Bene.DEPARTAMENTO,
                                    MUNICIPIO = Bene.MUNICIPIO,
                                    CELULAR = Bene.CELULAR,
                                    TELEFONO = Bene.TELEFONO,
                                    ESTADO_CIVIL = Bene.ESTADO_CIVIL,
                                    TIPO_PAGO = Bene.TIPO_PAGO,
                                    AGENCIA = Bene.AGENCIA,
                                };
                                // Same collection-based insert as the other two paths, in its own
                                // short-lived context.
                                foreach (var beneficiario in Bene.Beneficiario)
                                {
                                    persona.BENEFICIARIOS.Add(beneficiario);
                                }
                                aqui.PERSONA.Add(persona);
                                aqui.SaveChanges();
                                guardar = true;
                            }
                        }
                    }
                }
                else
                {
                    // Mensaje stays empty here, so the client gets CrearUsuario false with no
                    // message text.
                    ModelState.AddModelError("valor_cedula", "La cedula no puede estar vacia");
                    guardar = false;
                }
            }
            else
            {
                // An invalid model also returns CrearUsuario false with an empty Mensaje.
                guardar = false;
            }
            // The response uses the keys CrearUsuario and Mensaje, not the success, mensaje and
            // socio keys of Create and Edit.
            return new JsonResult
            {
                Data = new
                {
                    CrearUsuario = guardar,
                    Mensaje = Mensaje
                }
            };
        }

        // GET: Beneficiarios
        public ActionResult BeneficiariosPorSocio()
        {
            // The SOCIO dropdown lists every PERSONA by NOMBRES with none selected; the view gets
            // no model.
            ViewBag.SOCIO = new SelectList(db.PERSONA, "ID", "NOMBRES");
            return View();
        }
    }
}
