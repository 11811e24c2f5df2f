/*
 * Handles loan restructuring for the loans controller, plus the lookups and report actions around
 * it. Reestructuracion adds up the balances of the selected loans, resolves the member's pay
 * period and checks the guarantor's seniority. It then, in one transaction, creates a new loan
 * request, marks each old loan as restructured and closes out its unpaid installments.
 * DatoReestructuracion returns one loan's balances to fill the form, and BuscarSocio feeds member
 * autocomplete. Report actions accept form posts, redirect to GET actions with query values, and
 * bind those values into report parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Models;
using QuadeVan.Models.ViewModels;
using Microsoft.AspNet.Identity;

namespace QuadeVan.Controllers
{
    
    public partial class PrestamosController : Controller
    {
     
        /// <summary>
        /// Returns JSON with status, MSG and Idsolicitud; Idsolicitud stays 0 unless a request was
        /// saved. Checks run in order: period exists, guarantor seniority, then requested amount
        /// versus the restructured total.
        /// </summary>
        [HttpPost]
        public JsonResult Reestructuracion(ReestructuracionViewModel res)
        {
            bool exito = false;
            string msg_Text = "";
            decimal total = 0;
            int socio = 0;
            int NewSolicitud = 0;
            if (ModelState.IsValid)
            {
                // Each pass overwrites socio, so the member of the last listed loan owns the new
                // request; the loans are assumed to share one member.
                foreach (ReestructuracionDetalleViewModel item in res.ReestructuracionDetalle)
                {
                    // The total is principal plus interest across all loans; for example, 1000 +
                    // 50 and 500 + 0.25 give 1550.25.
                    total = total + item.principal + item.interes;
                    socio = db.PRESTAMO.Where(p => p.ID == item.prestamo).Select(p => p.SOCIO).FirstOrDefault();
                }

                //buscar el tipo de pago del socio
                PERSONA dato_socio = db.PERSONA.Where(p => p.ID == socio).FirstOrDefault();
                //obtener la queryble con el tipo de pago
                var query = db.PERIODO.Where(p => p.TIPO_PAGO == dato_socio.TIPO_PAGO);
                //ejecutar la query var lo guardar en una lista accesible
                var periodos = query.Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList();
                //le pasamos el id a la tabla de periodos 
                string periodo_id = periodos.Where(p => p.Periodo == res.PERIODO).Select(p => p.ID).FirstOrDefault();
                // The period is matched by its "NUMERO/YEAR" text among periods of the member's
                // payment type; with no match FirstOrDefault yields null and the request is
                // refused with "El periodo no existe".
                if (!String.IsNullOrEmpty(periodo_id))
                {
                    var query_fiador = db.PERSONA.Where(x => x.ID == res.SOCIO_ID_FIADOR);

                    // DbFunctions.DiffMonths runs in the database and counts whole months from the
                    // guarantor's join date to now.
                    var fiador = query_fiador.Select(s => new { Antiguedad = DbFunctions.DiffMonths(s.FECHA_INGRESO, DateTime.Now) }).FirstOrDefault();
                    int antiguedad_fiador = int.Parse(fiador.Antiguedad.ToString());
                    // The guarantor needs at least 36 months of seniority; 35 months is rejected.
                    if (antiguedad_fiador >= 36)
                    {
                        // A MONTO of zero means the request amount is the computed total; a
                        // nonzero MONTO must cover that total.
                        if (res.MONTO == 0)
                        {
                            // A fresh context is opened so its transaction covers every write
                            // below; changes made through the shared db context are outside it.
                            using (var entities = new QuadeVanEntities())
                            using (var transaccion = entities.Database.BeginTransaction())
                            {

                                var prestamo_solicitud = new PRESTAMO_SOLICITUD
                                {
                                    SOCIO = socio,
                                    FIADOR = res.SOCIO_ID_FIADOR,
                                    TIPO_PRESTAMO = res.TIPO_PRESTAMO,
                                    FECHA_SOLICITUD = res.FECHA_SOLICITUD,
                                    MONTO = total,
                                    PLAZO = res.PLAZO,
                                    MONEDA = res.MONEDA,
                                    RAZON = res.RAZON,
                                    REFERENCIA = res.REFERENCIA,
                                    ESTADO = 1,
                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                    FECHA_CREACION = DateTime.Now,
                                    PERIODO = periodo_id
                                };

                                entities.PRESTAMO_SOLICITUD.Add(prestamo_solicitud);
                                // The request is saved first so the database assigns its ID, which
                                // each old loan then references.
                                entities.SaveChanges();
                                NewSolicitud = prestamo_solicitud.ID;
                                foreach (ReestructuracionDetalleViewModel item in res.ReestructuracionDetalle)
                                {
                                    // Find loads each old loan by key inside the transactional
                                    // context.
                                    PRESTAMO pres = entities.PRESTAMO.Find(item.prestamo);
                                    pres.REESTRUCTURACION = "S";
                                    pres.ESTADO = 7; //Estado reestructurado
                                    // PRESTAMO_OLD on the old loan stores the ID of the new
                                    // request, linking the loan that was replaced to its
                                    // replacement.
                                    pres.PRESTAMO_OLD = NewSolicitud;
                                    entities.Entry(pres).State = EntityState.Modified;

                                    // Saving inside the loop writes each loan change within the
                                    // same open transaction; nothing is final until Commit.
                                    entities.SaveChanges();
                                    // Only installments still flagged unpaid ("N") are closed;
                                    // installments already paid keep their original payment data.
                                    List<PRESTAMO_DETALLE> pd = entities.PRESTAMO_DETALLE.Where(d => d.PRESTAMO == pres.ID && d.PAGADA == "N").ToList<PRESTAMO_DETALLE>();
                                    foreach (var item2 in pd)
                                    {
                                        PRESTAMO_DETALLE pdet = entities.PRESTAMO_DETALLE.Find(item2.ID);
                                        // Remaining installments are marked paid now, under the
                                        // current user, because their balance moved into the new
                                        // request.
                                        pdet.PAGADA = "S";
                                        pdet.FECHA_PAGO = DateTime.Now;
                                        pdet.USUARIO_PAGO = User.Identity.GetUserName();
                                        entities.Entry(pdet).State = EntityState.Modified;
                                        entities.SaveChanges();
                                    }
                                }
                                // If any step throws before this point, the transaction is
                                // disposed without a commit and its writes are rolled back.
                                transaccion.Commit();
                                exito = true;
                            }
                        }
                        else if (Math.Round(res.MONTO, 2) >= Math.Round(total, 2))
                        {
                            // This branch matches the zero-amount branch except that the request
                            // carries the member's MONTO, which is at least the total after
                            // rounding both to two decimals (1550.25 against 1550.249 counts as
                            // equal).
                            using (var entities = new QuadeVanEntities())
                            using (var transaccion = entities.Database.BeginTransaction())
                            {

                                var prestamo_solicitud = new PRESTAMO_SOLICITUD
                                {
                                    SOCIO = socio,
                                    FIADOR = res.SOCIO_ID_FIADOR,
                                    TIPO_PRESTAMO = res.TIPO_PRESTAMO,
                                    FECHA_SOLICITUD = res.FECHA_SOLICITUD,
                                    MONTO = res.MONTO,
                                    PLAZO = res.PLAZO,
                                    MONEDA = res.MONEDA,
                                    RAZON = res.RAZON,
                                    REFERENCIA = res.REFERENCIA,
                                    ESTADO = 1,
                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                    FECHA_CREACION = DateTime.Now,
                                    PERIODO = periodo_id
                                };

                                entities.PRESTAMO_SOLICITUD.Add(prestamo_solicitud);
                                entities.SaveChanges();
                                NewSolicitud = prestamo_solicitud.ID;
                                foreach (ReestructuracionDetalleViewModel item in res.ReestructuracionDetalle)
                                {
                                    PRESTAMO pres = entities.PRESTAMO.Find(item.prestamo);
                                    pres.REESTRUCTURACION = "S";
                                    pres.ESTADO = 7; //Estado reestructurado
                                    pres.PRESTAMO_OLD = NewSolicitud;
                                    entities.Entry(pres).State = EntityState.Modified;

                                    entities.SaveChanges();
                                    List<PRESTAMO_DETALLE> pd = entities.PRESTAMO_DETALLE.Where(d => d.PRESTAMO == pres.ID && d.PAGADA == "N").ToList<PRESTAMO_DETALLE>();
                                    foreach (var item2 in pd)
                                    {
                                        PRESTAMO_DETALLE pdet = entities.PRESTAMO_DETALLE.Find(item2.ID);
                                        pdet.PAGADA = "S";
                                        pdet.FECHA_PAGO = DateTime.Now;
                                        pdet.USUARIO_PAGO = User.Identity.GetUserName();
                                        entities.Entry(pdet).State = EntityState.Modified;
                                        entities.SaveChanges();
                                    }
                                }
                                transaccion.Commit();
                                exito = true;
                            }
                        }

                        else
                        {
                            // A nonzero amount below the total is rejected; the message tells the
                            // user to enter zero to take the exact total.
                            exito = false;
                            msg_Text = "El monto solicitado es inferior a la reestructuración, en tal caso ponga cero en el monto";
                        }
                    }
                    else
                    {
                        exito = false;
                        // The message is still empty at this point, so appending gives the same
                        // text as assigning it.
                        msg_Text += "El fiador no tiene la antiguedad suficiente.";
                    }
                }
                else
                {
                    exito = false;
                    msg_Text = "El periodo no existe";
                }
            }

            ViewBag.TIPO_PRESTAMO = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION");
            // On any failure path, or when ModelState is invalid, the status is false and
            // Idsolicitud is 0.
            return new JsonResult { Data = new { status = exito, MSG = msg_Text, Idsolicitud = NewSolicitud } };
        }

        /// <summary>
        /// Gathers one loan's member, type description and balances for the restructuring form;
        /// missing data leaves the defaults (empty strings, zeros).
        /// </summary>
        [HttpPost]
        public JsonResult DatoReestructuracion(int prestamo)
        {
            bool exito = false;
            string msg_Text = "";
            int? socio_id = 0;
            int? contador = 0;
            string socio_Nombre = "";
            string socio_Empleado = "";
            string ppinicio = "";
            string ppfin = "";
            decimal? intereses = 0;
            decimal? amortizacion = 0;
            string ttipo = "";

            if (!string.IsNullOrEmpty(prestamo.ToString()))
            {

                // The loan type description is read through the TIPO_PRESTAMO1 navigation in the
                // same query.
                var tipoprestamo = db.PRESTAMO.Where(p => p.ID == prestamo).Select(p => p.TIPO_PRESTAMO1.DESCRIPCION).FirstOrDefault();
                int socio = db.PRESTAMO.Where(p => p.ID == prestamo).Select(p => p.SOCIO).FirstOrDefault();
                PERSONA persona = db.PERSONA.Where(p => p.ID == socio).FirstOrDefault();
                // The stored procedure spGetSaldosReestructurar provides the balance figures; only
                // its first row is used.
                var data = db.spGetSaldosReestructurar(prestamo);
                var data_select = data.Select(r => new
                {
                    r.MONTO,
                    r.PAGADOS,
                    r.PENDIENTES,
                    r.PRINCIPAL,
                    r.INTERES,
                    r.PPINICIO,
                    r.PPFIN,
                    r.CONTADOR,
                    r.AMORTIZACION
                }).FirstOrDefault();
                socio_id = socio;
                // When no member is found, name and employee number stay empty.
                if (persona != null)
                {
                    socio_Nombre = persona.NOMBRES;
                    socio_Empleado = persona.NO_EMPLEADO;
                }

                // The type, the period range, the installment count, the amortization and the
                // interest are filled only when the procedure returned a row.
                if (data_select != null)
                {
                    ttipo = tipoprestamo;
                    ppinicio = data_select.PPINICIO;
                    ppfin = data_select.PPFIN;
                    contador = data_select.CONTADOR;
                    amortizacion = data_select.AMORTIZACION;
                    intereses = data_select.INTERES;

                }
                // Status is true whenever this block runs, even if no loan or balance row matched,
                // so callers need to check the fields.
                exito = true;
            }

            return new JsonResult { Data = new { status = exito, MSG = msg_Text, idsocio = socio_id, contador = contador, snombre = socio_Nombre, sempleado = socio_Empleado, pdesde = ppinicio, phasta = ppfin, amortizacion = amortizacion, intereses = intereses, tprestamo = ttipo } };
        }

        /// <summary>
        /// Autocomplete over members who have no FECHA_BAJA; the search is a substring match on the
        /// text "ID NOMBRES".
        /// </summary>
        [HttpPost]
        public JsonResult BuscarSocio(string nombre)
        {
            var socio = new List<AutoCompleteCustom>();
            // Because the ID is part of Name, typing digits also matches IDs; "12" finds member
            // 12, member 112 and any name containing "12".
            socio = db.PERSONA.Where(x => x.FECHA_BAJA == null).Select(a => new AutoCompleteCustom
            {
                Id = a.ID,
                Empleado = a.NO_EMPLEADO,
                Cedula = a.CEDULA,
                Name = a.ID + " " + a.NOMBRES,
                Salario = a.SALARIO,
                Cuota = a.CUOTA_AHORRO,
                Tipo_Pago = a.TIPO_PAGO

            }).Where(z => z.Name.Contains(nombre)).ToList();
            // AllowGet lets the same JSON be served to GET requests as well.
            return Json(socio, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Releases the shared db context when the controller is disposed; the contexts opened in
        /// the restructuring branches are released by their using blocks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the report filter page with payment-type options and a fixed activity list
        /// ("Pendiente", "Pagados").
        /// </summary>
        public ActionResult Reporte()
        {
            List<string> actividad = new List<string>();
            actividad.Add("Pendiente");
            actividad.Add("Pagados");
            ViewBag.pago = new SelectList(db.TIPO_PAGO, "ID", "DESCRIPCION");
            ViewBag.Actividad = new SelectList(actividad);
            return View();
        }
        /// <summary>
        /// Turns the posted filter form into a GET redirect so the report URL carries the period
        /// range as query values.
        /// </summary>
        [HttpPost]
        public ActionResult rptBitacoraDeudores(Hist_AportacionesViewModels Hist)
        {
            return RedirectToAction("rptBitacoraDeudores", "Prestamos", new { pInicio = Hist.PpInicio, pFin = Hist.PpFin });
        }
        /// <summary>
        /// Report parameters are set by position (0 = start, 1 = end) and hidden so the viewer does
        /// not prompt for them.
        /// </summary>
        public ActionResult rptBitacoraDeudores(string pInicio, string pFin)
        {
            rptBitacoraDeudoresFiadores rpt = new rptBitacoraDeudoresFiadores();
            rpt.Parameters[0].Value = pInicio;
            rpt.Parameters[0].Visible = false;
            rpt.Parameters[1].Value = pFin;
            rpt.Parameters[1].Visible = false;

            return View(rpt);
        }

        [HttpPost]
        public ActionResult rptCambioCuotas(Hist_AportacionesViewModels Hist)
        {
            return RedirectToAction("rptCambioCuotas", "Prestamos", new { pago = Hist.pago, pInicio = Hist.PpInicio });
        }

        /// <summary>
        /// The pInicio text in "NUMERO/YEAR" form is converted to a period ID for the chosen
        /// payment type; with no match the first parameter becomes null.
        /// </summary>
        public ActionResult rptCambioCuotas(int pago, string pInicio)
        {
            string inicio = pInicio;
            //tomar el periodo dependiendo el tipo de pago
            var periodos = db.PERIODO.Where(p => p.TIPO_PAGO == pago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList();
            //le pasamos el id al periodo para mostrarlo.
            string periodoInicio = periodos.Where(p => p.Periodo == pInicio).Select(p => p.ID).FirstOrDefault();

            // Parameter 0 gets the period ID, 1 the payment type and 2 the original period text,
            // all hidden from the viewer.
            rptCambioCuota rpt = new rptCambioCuota();
            rpt.Parameters[0].Value = periodoInicio;
            rpt.Parameters[0].Visible = false;
            rpt.Parameters[1].Value = pago;
            rpt.Parameters[1].Visible = false;
            rpt.Parameters[2].Value = inicio;
            rpt.Parameters[2].Visible = false;

            return View(rpt);
        }

        /// <summary>
        /// Redirects the posted filters to the GET action of the same name with payment type and
        /// period range as query values.
        /// </summary>
        [HttpPost]
        public ActionResult rptDetalleAplicaciones(Hist_AportacionesViewModels Hist)
        {
            return RedirectToAction("rptDetalleAplicaciones", "Prestamos", new { pago = Hist.pago, pInicio = Hist.PpInicio, pFin = Hist.PpFin });
        }
    }
}
