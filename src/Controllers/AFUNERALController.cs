/*
 * Serves the administrator screens for funeral assistance: it registers a member's death claim for
 * a payroll period, lists, edits and deletes claims, keeps the configured assistance amount and
 * the set of contributing members, and starts reports. The Create view calls the JSON actions
 * (member lookup, beneficiary list, beneficiary relationship and period check) before it posts the
 * claim. Posting turns the typed period into a stored period id through
 * SolicitudLogic.PeriodoSistemaUno and requires that period to be open. It then writes one
 * AYUDA_FUNERAL header and one AYUDA_FUNERAL_DET charge line for each other contributing member of
 * the same pay type. The shared db context serves reads and most edits, while the claim rebuild,
 * the amount update and the contributor toggles each use their own short-lived context.
 */
using QuadeVan.Models;
using QuadeVan.Models.LogicaNegocio;
using QuadeVan.Models.ViewModels;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Web.Mvc;

namespace QuadeVan.Controllers
{
    /// <summary>
    /// Every action in this controller needs the Administrador role.
    /// </summary>
    [AccessDeniedAuthorize(Roles = "Administrador")]

    public class AFUNERALController : Controller
    {      
        /// <summary>
        /// One context lives for each controller instance and is released in Dispose, so entities
        /// it loads are tracked for the whole request.
        /// </summary>
        private QuadeVanEntities db = new QuadeVanEntities();

        // GET: AFUNERAL
        public ActionResult Index()
        {
            return View(db.AYUDA_FUNERAL.ToList());
        }

        // GET: AFUNERAL/Details/5
        public ActionResult Details(int? persona)
        {
            if (persona == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // The id is a PERSONA key, so this page shows the member record and not a funeral
            // claim.
            PERSONA socio = db.PERSONA.Find(persona);
            if (socio == null)
            {
                return HttpNotFound();
            }
            return View(socio);
        }

        // GET: AFUNERAL/Create
        public ActionResult Create()
        {
            ViewBag.PARENTESCO = new SelectList(db.PARENTESCO, "ID", "DESCRIPCION");
            ViewBag.TIPO_PAGO= new SelectList(db.TIPO_PAGO, "ID", "DESCRIPCION");
            // Reads the amount from the first CONFIGURACION row only. If that table is empty,
            // FirstOrDefault returns null and reading MONTO throws.
            ViewBag.MONTO = (from p in db.CONFIGURACION select new
            {
                MONTO = p.MONTO_AYUDA_FUNERAL
               

            }).FirstOrDefault().MONTO;

            // The view writes this script into the page so the client function runs when the
            // window loads.
            ViewBag.Mensaje = "$( window ).load(function() { inicial();}); ";


            return View();
        }

        /// <summary>
        /// Returns the relationship of one beneficiary so the form can preselect it. tipo is always
        /// true. An unknown beneficiary id yields parentesco 0, because FirstOrDefault on an int
        /// column gives the default value.
        /// </summary>
        public JsonResult GetDatoBeneFuneral(int beneficiario)
        {
            var tipo = false;
            int parentesco = (from p in db.BENEFICIARIOS
                            where p.ID == beneficiario
                            select p.PARENTESCO).FirstOrDefault();
            
            tipo = true;


            return new JsonResult { Data = new { tipo, parentesco } };
        }


        /// <summary>
        /// Fills the beneficiary dropdown for a member, keeping only rows whose TIPO_BENEFICIARIO
        /// is 2.
        /// </summary>
        public JsonResult GetBeneFuneral(int Socio)
        {
           var tipos = new List<getDetailsBeneficiario>();

            tipos = (from p in db.BENEFICIARIOS
                     where (p.TIPO_BENEFICIARIO == 2 && p.SOCIO == Socio)
                     select new getDetailsBeneficiario
                     {
                         Text = p.NOMBRE.ToString(),
                         Value = p.ID,
                     }).ToList();

            // The SelectList is serialized as JSON, so the client receives its items as Value/Text
            // pairs.
            return Json(new SelectList(tipos, "Value", "Text"));
        }



        [HttpPost]
        public ActionResult GetDatoSocio(int Socio)
        {
            var tipo = false;
            var Mensaje = "";           
            var NoEmpleado = "";
            var Nombre = "";
            var Agencia = "";
            var pago = "";
            var descTipoPago = "";
            // Socio is an int, so its string form is never empty and the lookup below always runs.
            if (!string.IsNullOrEmpty(Socio.ToString()))
            {
                // Only members with no FECHA_BAJA count. A member who has left the organization is
                // reported as not existing.
                var DatosPersona = (from p in db.PERSONA
                                    where (p.ID == Socio && p.FECHA_BAJA == null)
                                    select p).FirstOrDefault();

                if (DatosPersona != null)
                {
                    tipo = true;
                    NoEmpleado = DatosPersona.NO_EMPLEADO;
                    Nombre = DatosPersona.NOMBRES;
                    // AGENCIA1 and TIPO_PAGO1 are navigation properties, loaded when they are
                    // read, that supply the agency name and the pay-type description. pago carries
                    // the raw pay-type id as text.
                    Agencia = DatosPersona.AGENCIA1.NOMBRE;
                    pago = DatosPersona.TIPO_PAGO.ToString();
                    descTipoPago = DatosPersona.TIPO_PAGO1.DESCRIPCION;

                }
                else
                {
                    Mensaje = "El numero de socio No existe";
                    tipo = false;
                }
            }

            return new JsonResult { Data = new { tipo, Mensaje, NoEmpleado, Nombre, Agencia, pago, descTipoPago } };
        }

        /// <summary>
        /// Checks the period on the client side before posting, using the same two steps as Create:
        /// the typed period must resolve to an id, and the matching PERIODO row must have ESTADO
        /// "A".
        /// </summary>
        [HttpPost]
        public ActionResult ValidarPeriodo(int tipo_pago, string periodo)
        {
            var tipo = false;
            var Mensaje = "";
            string per = "";
            per = SolicitudLogic.PeriodoSistemaUno(tipo_pago, periodo);

            if (string.IsNullOrEmpty(per))
            {
                Mensaje = "El Periodo no existe";
                tipo = false;
            }
            else
            {
                var aplicado = (from p in db.PERIODO
                                where p.ID == per && p.TIPO_PAGO == tipo_pago
                                select p.ESTADO).FirstOrDefault();
                // Any other state, including a missing PERIODO row (null), falls through to the
                // closed-period message.
                if(aplicado=="A")
                { tipo = true; }
                else
                {
                    Mensaje = "El Periodo se encuentra cerrado, para generar la ayuda funeral debe ser con un periodo abierto, comuniquese con su Administrador!!!";
                    tipo = false;
                }
               

            }
            
            return new JsonResult { Data = new { tipo, Mensaje } };
        }


        // POST: AFUNERAL/Create
        // Para protegerse de ataques de creación excesiva, habilite las propiedades específicas a las que desea enlazar. Para obtener 
        // más detalles, vea https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]

        /// Guadar datos de ayuda Funeral
        public ActionResult Create(FuneralViewModel model)
        {
            // The dropdowns are rebuilt first because every path of this action returns the view.
            ViewBag.PARENTESCO = new SelectList(db.PARENTESCO, "ID", "DESCRIPCION");
            ViewBag.TIPO_PAGO = new SelectList(db.TIPO_PAGO, "ID", "DESCRIPCION");

            string per = "";
            var Mensaje = "";
            if (ModelState.IsValid)
            {
                // model.PERIODO is what the user typed. per is the stored period id that every
                // table below is keyed on, and an empty result means no such period.
                per = SolicitudLogic.PeriodoSistemaUno(model.TIPO_PAGO, model.PERIODO);

                if (string.IsNullOrEmpty(per))
                {
                    Mensaje = "El Periodo no existe";
                }
                else
                {
                    var aplicado = (from p in db.PERIODO
                                    where p.ID == per && p.TIPO_PAGO == model.TIPO_PAGO
                                    select p.ESTADO).FirstOrDefault();
                    if (aplicado == "A")
                    {



                        var Monto = (from p in db.CONFIGURACION
                                     select new
                                     {
                                         MONTO = p.MONTO_AYUDA_FUNERAL
                                     }).FirstOrDefault();

                        // Runs before any claim row changes. It receives the period, a notice that
                        // the payroll has to be generated again, the module name and the current
                        // user.
                        SolicitudLogic.ValidaProcesoPlanilla(per, "Se genero ayuda Funeral debera volver a generar la Planilla.", "Ayuda Funeral", User.Identity.GetUserName());

                        // Every active contributor of the claim's pay type except the member who
                        // had the loss gets a charge line. The list is read once and reused by
                        // both branches below.
                        var personas = db.PERSONA.Where(p => p.AYUDA_FUNERAL == "S" && p.FECHA_BAJA == null && p.ID != model.SOCIO && p.TIPO_PAGO == model.TIPO_PAGO)
                                    .Select(p => new { ID = p.ID }).ToList();

                        // The two lookups tell a pending claim (APLICADO "N") from an applied one
                        // (APLICADO "S") for the same period, pay type and member.
                        var periodoPendiente = (from p in db.AYUDA_FUNERAL
                                      where p.PERIODO == per && p.TIPO_PAGO == model.TIPO_PAGO && p.SOCIO == model.SOCIO && p.APLICADO == "N"
                                      select p.PERIODO).FirstOrDefault();

                        var periodoAplicado = (from p in db.AYUDA_FUNERAL
                                       where p.PERIODO == per && p.TIPO_PAGO == model.TIPO_PAGO && p.SOCIO == model.SOCIO && p.APLICADO == "S"
                                       select p.PERIODO).FirstOrDefault();

                        // An applied claim is never rebuilt. The view only gets a script that runs
                        // a client function, and ViewBag.Error stays unset.
                        if(periodoAplicado!=null)
                        {
                       
                            ViewBag.Mensaje = "$( window ).load(function() { PeriodoPago();}); ";
                            return View(model);
                        }

                        // A pending claim is replaced: all its charge lines and its header are
                        // deleted, then it is written again with the current amount and
                        // contributor list.
                        if (periodoPendiente != null)
                        {
                            var del = db.AYUDA_FUNERAL_DET.Where(p => p.PERIODO == per && p.TIPO_PAGO == model.TIPO_PAGO && p.SOCIO_OCURRENCIA == model.SOCIO)
                                   .Select(p => new { PERIODO = p.PERIODO, LINEA = p.LINEA, OCURRENCIA = p.SOCIO_OCURRENCIA, SOCIO = p.SOCIO }).ToList();



                            // The loop runs once per row in del and each pass removes the first
                            // row that still matches. Example: with 3 lines, the passes remove
                            // them one by one until none is left. Each removal is saved right
                            // away.
                            foreach (var id in del)
                            {
                                var Elimina = (from p in db.AYUDA_FUNERAL_DET
                                               where p.PERIODO == per && p.SOCIO_OCURRENCIA == model.SOCIO && p.TIPO_PAGO == model.TIPO_PAGO
                                               select new
                                               {
                                                   PERIODO = p.PERIODO,
                                                   LINEA = p.LINEA,
                                                   OCURRENCIA = p.SOCIO_OCURRENCIA,
                                                   SOCIO = p.SOCIO,
                                                   TIPOPAGO = p.TIPO_PAGO

                                               }).FirstOrDefault();

                                // Find takes the composite key in this order: period, line,
                                // occurrence member, charged member, pay type.
                                AYUDA_FUNERAL_DET detalle = db.AYUDA_FUNERAL_DET.Find(Elimina.PERIODO, Elimina.LINEA, Elimina.OCURRENCIA, Elimina.SOCIO, Elimina.TIPOPAGO);
                                db.AYUDA_FUNERAL_DET.Remove(detalle);
                                db.SaveChanges();
                            }

                            AYUDA_FUNERAL ayudafuneral = db.AYUDA_FUNERAL.Find(per, model.SOCIO, model.TIPO_PAGO);
                            db.AYUDA_FUNERAL.Remove(ayudafuneral);
                            // The header is deleted even when no contributors remain. In that case
                            // the branch below writes no new claim and only sets "No hay socios".
                            db.SaveChanges();

                            if (personas.Count>0)
                            {
                                // A separate context writes the new rows, so they do not mix with
                                // the entities just removed through db.
                                using (var context = new QuadeVanEntities())
                                {
                                    AYUDA_FUNERAL fun = new AYUDA_FUNERAL
                                    {
                                        PERIODO = per,
                                        SOCIO = model.SOCIO,
                                        TIPO_PAGO = model.TIPO_PAGO,
                                        TIPO_PAGO_SOCIO = model.TIPO_PAGO_SOCIO,
                                        PARENTESCO = model.PARENTESCO,
                                        FECHA_OCURRENCIA = model.FECHA_OCURRENCIA,
                                        NOMBRE_FALLECIDO = model.NOMBRE_FALLECIDO,
                                        FECHA_CREACION = DateTime.Now,
                                        USUARIO_CREACION = User.Identity.GetUserName(),
                                        APLICADO = "N"

                                    };
                                    context.AYUDA_FUNERAL.Add(fun);
                                    // The header is saved before its lines, which then refer to it
                                    // by period, pay type and member.
                                    context.SaveChanges();

                                    // Line numbers start at 1 for each claim. Example:
                                    // contributors 12, 40 and 7 give LINEA 1, 2 and 3, each
                                    // charged Monto.MONTO, with SOCIO_OCURRENCIA set to the claim
                                    // member.
                                    var linea = 0;
                                    foreach (var id in personas)
                                    {
                                        linea++;
                                        AYUDA_FUNERAL_DET det = new AYUDA_FUNERAL_DET
                                        {
                                            PERIODO = per,
                                            TIPO_PAGO = model.TIPO_PAGO,
                                            LINEA = linea,
                                            SOCIO = id.ID,
                                            SOCIO_OCURRENCIA = model.SOCIO,
                                            TIPO_PAGO_SOCIO = model.TIPO_PAGO_SOCIO,
                                            MONTO = Convert.ToDecimal(Monto.MONTO),
                                            PAGADO = "N"

                                        };

                                        context.AYUDA_FUNERAL_DET.Add(det);
                                        // Each line is saved on its own. If a later save fails,
                                        // the header and the earlier lines are already stored.
                                        context.SaveChanges();

                                        // Set on every pass, so it is set whenever at least one
                                        // line was written.
                                        ViewBag.Mensaje = "$( window ).load(function() { Funeraria();}); ";
                                    }


                                }
                            }
                            else
                            {
                                Mensaje = "No hay socios";
                            }                          
                        }

                        else
                        {
                            // With no pending claim, this branch writes the header and lines the
                            // same way, but deletes nothing first.
                            if (personas.Count > 0)
                            {
                                using (var context = new QuadeVanEntities())
                                {
                                    AYUDA_FUNERAL fun = new AYUDA_FUNERAL
                                    {
                                        PERIODO = per,
                                        SOCIO = model.SOCIO,
                                        TIPO_PAGO = model.TIPO_PAGO,
                                        TIPO_PAGO_SOCIO = model.TIPO_PAGO_SOCIO,
                                        PARENTESCO = model.PARENTESCO,
                                        FECHA_OCURRENCIA = model.FECHA_OCURRENCIA,
                                        NOMBRE_FALLECIDO = model.NOMBRE_FALLECIDO,
                                        FECHA_CREACION = DateTime.Now,
                                        USUARIO_CREACION = User.Identity.GetUserName(),
                                        APLICADO = "N"

                                    };
                                    context.AYUDA_FUNERAL.Add(fun);
                                    context.SaveChanges();

                                    var linea = 0;
                                    foreach (var id in personas)
                                    {
                                        linea++;
                                        AYUDA_FUNERAL_DET det = new AYUDA_FUNERAL_DET
                                        {
                                            PERIODO = per,
                                            TIPO_PAGO = model.TIPO_PAGO,
                                            LINEA = linea,
                                            SOCIO = id.ID,
                                            SOCIO_OCURRENCIA = model.SOCIO,
                                            TIPO_PAGO_SOCIO = model.TIPO_PAGO_SOCIO,
                                            MONTO = Convert.ToDecimal(Monto.MONTO),
                                            PAGADO = "N"

                                        };

                                        context.AYUDA_FUNERAL_DET.Add(det);
                                        context.SaveChanges();

                                        ViewBag.Mensaje = "$( window ).load(function() { Funeraria();}); ";
                                    }


                                }
                            }
                            else
                            {
                                Mensaje = "No hay socios";
                            }
                               
                            

                            
                        }
                    }
                    else
                    {
                        Mensaje = "El Periodo se encuentra cerrado, para generar la ayuda funeral debe ser con un periodo abierto, comuniquese con su Administrador!!!";
                    }
                }

            }

            // Success and failure both return to the form. Mensaje stays empty on success, and the
            // client script set above signals the result.
            ViewBag.Error = Mensaje;
            return View(model);
        }

        // GET: AFUNERAL/Edit/5
        public ActionResult Edit(int? id, string periodo, int? tipo_pago)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // The claim key is period, member and pay type, in that order. All three come from the
            // query string.
            AYUDA_FUNERAL aYUDA_FUNERAL = db.AYUDA_FUNERAL.Find(periodo, id, tipo_pago);
            if (aYUDA_FUNERAL == null)
            {
                return HttpNotFound();
            }
            ViewBag.PERIODO = new SelectList(db.PERIODO, "ID", "NUMERO", aYUDA_FUNERAL.PERIODO);
            return View(aYUDA_FUNERAL);
        }

        // POST: AFUNERAL/Edit/5
        // Para protegerse de ataques de creación excesiva, habilite las propiedades específicas a las que desea enlazar. Para obtener 
        // más detalles, vea https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "PERIODO,SOCIO,TIPO_PAGO,TIPO_PAGO_SOCIO,PARENTESCO,FECHA_OCURRENCIA,NOMBRE_FALLECIDO,TIPO_CAMBIO,FECHA_CREACION,USUARIO_CREACION,APLICADO,FECHA_APLICACION,USUARIO_APLICO,ROC,CONSECUTIVO")] AYUDA_FUNERAL aYUDA_FUNERAL)
        {
            if (ModelState.IsValid)
            {
                // Marking the whole entity Modified writes every column. Columns left out of the
                // Bind list take their default values instead of keeping the stored ones.
                db.Entry(aYUDA_FUNERAL).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.PERIODO = new SelectList(db.PERIODO, "ID", "NUMERO", aYUDA_FUNERAL.PERIODO);
            return View(aYUDA_FUNERAL);
        }

        // GET: AFUNERAL/Delete/5
        public ActionResult Delete(int? id, string periodo, int? tipo_pago)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            AYUDA_FUNERAL aYUDA_FUNERAL = db.AYUDA_FUNERAL.Find(periodo, id, tipo_pago);
            if (aYUDA_FUNERAL == null)
            {
                return HttpNotFound();
            }
            return View(aYUDA_FUNERAL);
        }

        // POST: AFUNERAL/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id, string periodo, int tipo_pago)
        {
            AYUDA_FUNERAL aYUDA_FUNERAL = db.AYUDA_FUNERAL.Find(periodo, id, tipo_pago);
            if (aYUDA_FUNERAL == null)
            {
                return HttpNotFound();
            }
            // The charge lines of the claim are queued for removal together with the header, so
            // one SaveChanges deletes both or neither.
            db.AYUDA_FUNERAL_DET.RemoveRange(db.AYUDA_FUNERAL_DET.Where(p => p.PERIODO == periodo && p.TIPO_PAGO == tipo_pago && p.SOCIO_OCURRENCIA == id));
            db.AYUDA_FUNERAL.Remove(aYUDA_FUNERAL);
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

        [HttpPost]
        public JsonResult GetPersonaFuneralActivos()
        {


            // Lists all members with AYUDA_FUNERAL "S". Unlike Create, this does not filter on
            // FECHA_BAJA, so members who have left also appear.
            var personas = db.PERSONA.Where(p => p.AYUDA_FUNERAL == "S")
                                    .Select(p => new { ID = p.ID, DIRECCION = p.DIRECCION, SALARIO = p.SALARIO, AYUDA = p.AYUDA_FUNERAL, NOMBRE = p.NOMBRES }).ToList();

            return new JsonResult { Data = new { personas } };


        }

        [HttpPost]
        public JsonResult GetPersonaFuneralExcepciones()
        {


            // The opposite list: members with AYUDA_FUNERAL "N", who are left out of charge lines.
            var personas = db.PERSONA.Where(p => p.AYUDA_FUNERAL == "N")
                                    .Select(p => new { ID = p.ID, DIRECCION = p.DIRECCION, SALARIO = p.SALARIO, AYUDA = p.AYUDA_FUNERAL, NOMBRE = p.NOMBRES }).ToList();

            return new JsonResult { Data = new { personas } };


        }


        /// <summary>
        /// Saves a new assistance amount into the CONFIGURACION row with key 1. Create reads its
        /// amount from the first row of that table.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Index(FuneralViewModel model)
        {
            
            if (ModelState.IsValid)
            {
                using (var context = new QuadeVanEntities())
                {
                    CONFIGURACION cnf = context.CONFIGURACION.Find(1);
                    cnf.MONTO_AYUDA_FUNERAL = model.MONTO;
                    context.Entry(cnf).State = EntityState.Modified;
                    context.SaveChanges();

                    ViewBag.Filtro=true                   ;

                    // On success the browser goes to the claim form. If the model is not valid,
                    // the claim list is shown again.
                    return RedirectToAction("Create");

                }
                   

               
            }

            return View(db.AYUDA_FUNERAL.ToList());
        }

        /// <summary>
        /// Sets AYUDA_FUNERAL to "S", which puts the member into the contributor list used by
        /// Create.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult RemovePersonaInactiva(int ID)
        {
            if (ModelState.IsValid)
            {
                using (var context = new QuadeVanEntities())
                {
                    PERSONA per = context.PERSONA.Find(ID);
                    // An ID that does not exist makes Find return null, so this assignment throws.
                    per.AYUDA_FUNERAL = "S";
                    context.Entry(per).State = EntityState.Modified;
                    context.SaveChanges();

                    ViewBag.Filtro = true;

                }



            }

            // Echoes the ID so the client can move that row between lists.
            return Json(ID);
        }


        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult RemovePersonAactiva(int ID)
        {
            if (ModelState.IsValid)
            {
                using (var context = new QuadeVanEntities())
                {
                    PERSONA per = context.PERSONA.Find(ID);
                    per.AYUDA_FUNERAL = "N";
                    context.Entry(per).State = EntityState.Modified;
                    context.SaveChanges();

                    ViewBag.Filtro = true;

                }



            }

            return Json(ID);
        }


        /// <summary>
        /// The activity options are plain strings. PagosAyudaFuneral matches "Pendiente" exactly.
        /// </summary>
        public ActionResult Reporte()
        {
            List<string> act = new List<string>();

            act.Add("Pendiente");
            act.Add("Pagados");

            ViewBag.pago = new SelectList(db.TIPO_PAGO, "ID", "DESCRIPCION");
            ViewBag.Actividad = new SelectList(act);

            return View();
        }

        [HttpPost]
        public ActionResult PagosAyudaFuneral(Hist_AportacionesViewModels Hist)
        {

            // Redirects the posted filters to the GET action as query-string values, so the report
            // URL can be reloaded.
            return RedirectToAction("PagosAyudaFuneral", "AFUNERAL",
                   new
                   {
                       pago = Hist.pago,
                       pInicio = Hist.PpInicio,
                       pFin = Hist.PpFin,
                       actividad = Hist.Actividad
                   });
           
        }
        public ActionResult PagosAyudaFuneral(String pInicio, String pFin,int pago,String actividad)
        {

            // The start and end periods are turned into stored ids through the same lookup that
            // Create uses.
            var PerInicio = SolicitudLogic.PeriodoSistemaUno(pago, pInicio);

            var PerFin = SolicitudLogic.PeriodoSistemaUno(pago, pFin);

            String pagado = "";

            // "Pendiente" selects unpaid lines (PAGADO "N"). Any other value, including null,
            // selects "S".
            if (actividad == "Pendiente")
            {
                pagado = "N";
            }
            else
            {
                pagado = "S";
            }


            ControlDePago rpt = new ControlDePago();
            // The report parameters are set by position: start id, end id, paid flag and pay type.
            // Each is marked not visible.
            rpt.Parameters[0].Value = PerInicio;
            rpt.Parameters[0].Visible = false;
            rpt.Parameters[1].Value = PerFin;
            rpt.Parameters[1].Visible = false;
            rpt.Parameters[2].Value = pagado;
            rpt.Parameters[2].Visible = false;
            rpt.Parameters[3].Value = pago;
            rpt.Parameters[3].Visible = false;


            return View(rpt); 
        }

        /// <summary>
        /// Imprirmir Ayuda funeral formato antiguo 2019
        /// </summary>
        /// <param name="Hist"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult AyudaFuneralEntregada(Hist_AportacionesViewModels Hist)
        {

            // Only the pay type and the start period are passed on. The end period and activity
            // are dropped.
            return RedirectToAction("AyudaFuneralEntregada", "AFUNERAL",
                   new
                   {
                       pago = Hist.pago,
                       pInicio = Hist.PpInicio
                  
                       
                   });

           
        }

        public ActionResult AyudaFuneralEntregada(String pInicio,  int pago)
        {

            var IdPeriodo = SolicitudLogic.PeriodoSistemaUno(pago, pInicio);


      

            //AYUDA FUNERAL ENTREGADA

            rptAyudaEntregada rpt = new rptAyudaEntregada();
            // Parameter 0 gets the resolved period id and parameter 1 the period text as typed.
            // Both describe the same period.
            rpt.Parameters[0].Value = IdPeriodo;
            rpt.Parameters[0].Visible = false;
            rpt.Parameters[1].Value = pInicio;
            rpt.Parameters[1].Visible = false;
            rpt.Parameters[2].Value = pago;
            rpt.Parameters[2].Visible = false;

            return View(rpt);
        }

        /// <summary>
        /// Renders the view with no model or ViewBag data.
        /// </summary>
        public ActionResult V_FormatoAyuda()
        {

            return View();

        }
    }
}
