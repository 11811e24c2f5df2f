/*
 * Prepares printable reports and builds members' account statements. Most actions turn a period
 * typed as "NUMERO/YEAR" into a PERIODO ID for the chosen payment type. They then load report
 * objects with hidden positional parameters and hand them to a view. The POST GenerarEstadoCuenta
 * checks that the period exists and is not closed, runs spEstadoCuenta for one member or for each
 * active member lacking a statement, and answers with JSON. Every query uses the class-level db
 * context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Models;
using QuadeVan.Reports.Formalizar;
using QuadeVan.Models.ViewModels;


namespace QuadeVan.Controllers
{
    public partial class PrestamosController : Controller
    {

        //ALL START HERE FOR THE PRINTING REPORT
        public ActionResult rptDetalleAplicaciones(string pInicio, string pFin, int pago)
        {
            // The raw period texts are kept so that they can be sent as the report's description
            // parameters next to the resolved IDs.
            string inicio = pInicio;
            string pendiente = pFin;

            //Convert Periodo to ID
            var periodo = (from p in db.PERIODO where p.TIPO_PAGO == pago select new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList();
            // The typed text must match the "NUMERO/YEAR" concatenation exactly, for example
            // NUMERO 5 and YEAR 2021 give "5/2021". With no match, FirstOrDefault yields null, and
            // null goes to the report.
            string periodoInicio = periodo.Where(p => p.Periodo == pInicio).Select(p => p.ID).FirstOrDefault();
            string periodoFin = periodo.Where(p => p.Periodo == pFin).Select(p => p.ID).FirstOrDefault();

            // Parameters are set by index, so this order must match the report's own parameter
            // list: 0 and 1 are period IDs, 2 and 3 are the period texts. Each one is hidden, so
            // only this action supplies it.
            var model = new rptDetalleAplicaiones();
            //send parameters of the report genereated for the user idonly for use id
            model.Parameters[0].Value = periodoInicio;                    //pInicio
            model.Parameters[0].Visible = false;

            model.Parameters[1].Value = periodoFin;                       //pFin
            model.Parameters[1].Visible = false;

            model.Parameters[2].Value = inicio;                           //descInicio
            model.Parameters[2].Visible = false;

            model.Parameters[3].Value = pendiente;                            //descFin
            model.Parameters[3].Visible = false;


            return View(model);
        }

        /// <summary>
        /// The form post is turned into a redirect to the GET action of the same name, which
        /// carries the payment type and both period texts as query values.
        /// </summary>
        [HttpPost]
        public ActionResult rptDetalleDeSolicitudPrestamo(Hist_AportacionesViewModels Hist)
        {
            return RedirectToAction("rptDetalleDeSolicitudPrestamo","Prestamos",new { pago = Hist.pago, pInicio = Hist.PpInicio, pFin = Hist.PpFin });
        }
        /// <summary>
        /// Follows the same steps as rptDetalleAplicaciones but fills the loan-request detail
        /// report.
        /// </summary>
        public ActionResult rptDetalleDeSolicitudPrestamo(string pInicio, string pFin, int pago)
        {
            string inicio = pInicio;
            string pendiente = pFin;

            //Convert Periodo to ID
            var periodo = (from p in db.PERIODO where p.TIPO_PAGO == pago select new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList();
            string periodoInicio = periodo.Where(p => p.Periodo == pInicio).Select(p => p.ID).FirstOrDefault();
            string periodoFin = periodo.Where(p => p.Periodo == pFin).Select(p => p.ID).FirstOrDefault();

            var model = new rptDetalleSolicitudPrestamo();
            //send parameters of the report genereated for the user idonly for use id
            model.Parameters[0].Value = periodoInicio;                    //pInicio
            model.Parameters[0].Visible = false;

            model.Parameters[1].Value = periodoFin;                       //pFin
            model.Parameters[1].Visible = false;

            model.Parameters[2].Value = inicio;                           //descInicio
            model.Parameters[2].Visible = false;

            model.Parameters[3].Value = pendiente;                            //descFin
            model.Parameters[3].Visible = false;


            return View(model);
        }

        public ActionResult Estado_Cuenta()
        {
            return View();
        }

        [HttpPost]
        public JsonResult GetEstadoCuenta()
        {
            // The APLICADO flag is mapped "S" to "Si" and "N" to "No". Any other value, null
            // included, is passed through unchanged.
            var estados = db.spGetListaEstadoCuenta().Select(s => new { s.PERIODODESC, s.TIPO_PAGO, APLICADO = s.APLICADO == "S" ? "Si" : s.APLICADO == "N" ? "No" : s.APLICADO }).ToList();
            // The client gets the list under an "estados" property rather than as a bare array.
            return new JsonResult { Data = new { estados } };
        }

        //ESTADO DE CUENTA 

        public ActionResult GenerarEstadoCuenta()
        {
            // Fills the payment-type dropdown, with ID as the value and DESCRIPCION as the text.
            ViewBag.TIPOPAGO = new SelectList(db.TIPO_PAGO, "ID", "DESCRIPCION");
            return View();

        }
        public JsonResult GetSocio_TipoPago(int TipoPago)
        {
            var lstTipoPago = new List<getSocioPorTipoPago>();
            // Only members with no FECHA_BAJA and the requested payment type are listed, each
            // shown as its ID followed by NOMBRES. Json without AllowGet rejects GET requests, so
            // this is reachable by POST only.
            lstTipoPago = db.PERSONA.Where(p => p.TIPO_PAGO == TipoPago && p.FECHA_BAJA == null).Select(p => new getSocioPorTipoPago { Text = p.ID + " " + p.NOMBRES, Value = p.ID }).ToList();
            return Json(new SelectList(lstTipoPago, "Value", "Text"));
        }
        [HttpPost]
        public ActionResult GenerarEstadoCuenta(EstadoCuentaViewModels estado)
        {
            // These defaults are returned when model validation fails: resultado false and an
            // empty message.
            bool resultado = false;
            string mensaje = "";
            if (ModelState.IsValid)
            {
                //Convert Periodo to ID
                var periodo = (from p in db.PERIODO where p.TIPO_PAGO == estado.TIPOPAGO select new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList();
                // Null when the selected period text does not match any period of this payment
                // type.
                string PeriodoInicio = periodo.Where(p => p.Periodo == estado.PERIODO).Select(p => p.ID).FirstOrDefault();

                if (!string.IsNullOrEmpty(PeriodoInicio))
                {
                    ///validar si el ultimo periodo es correcto 
                    var periodoUpdate = (from p in db.PERIODO where p.ID == PeriodoInicio && p.TIPO_PAGO == estado.TIPOPAGO && p.ESTADO == "C" select p).FirstOrDefault();
                    // A period with ESTADO "C" is closed, and no statement is generated for it.
                    if (periodoUpdate != null)
                    {
                        resultado = false;
                        mensaje = "El periodo se encuentra cerrado";
                    }
                    else if (estado.SOCIO != 0)//validar que la solicitud venga de un socio 
                    {
                        // Single-member path: generation is refused if a statement already exists
                        // for this member and period.
                        var ec = (from e in db.ESTADO_CUENTA
                                  where e.PERIODO == PeriodoInicio && e.SOCIO == estado.SOCIO
                                  select e).FirstOrDefault();
                        if (ec != null)
                        {
                            resultado = false;
                            mensaje = "Ya existe un estado de cuenta para este socio";
                        }
                        else
                        {
                            // The stored procedure runs on its own context, which is disposed
                            // right away. The same period ID is passed as both the start and the
                            // end.
                            using (QuadeVanEntities dbs = new QuadeVanEntities()) //Estado cuenta para un socio
                            {
                                dbs.spEstadoCuenta(PeriodoInicio, PeriodoInicio, estado.TIPOPAGO, estado.SOCIO);
                            }
                            resultado = true;
                        }
                    }
                    else// el tipo de solicitud del estado de cuenta vendra de tipo de pago 
                    {
                        // A SOCIO of 0 means every active member of the payment type gets a
                        // statement.
                        var socios = (from p in db.PERSONA
                                      where p.FECHA_BAJA == null && p.TIPO_PAGO == estado.TIPOPAGO
                                      select p).ToList();
                        if(socios.Count > 0)
                        { 
                            foreach (var socio in socios)
                            {
                                // Members who already have a statement are skipped without notice,
                                // so a rerun fills only the missing ones. resultado is still true
                                // even if every member was skipped.
                                var esta_cuenta = (from e in db.ESTADO_CUENTA where e.PERIODO == PeriodoInicio && e.SOCIO == socio.ID select e).FirstOrDefault();
                                if (esta_cuenta == null)
                                {
                                    using (QuadeVanEntities dbs = new QuadeVanEntities()) //Estado cuenta para un socio
                                    {
                                        // socio.TIPO_PAGO always equals estado.TIPOPAGO here
                                        // because of the filter in the query above.
                                        dbs.spEstadoCuenta(PeriodoInicio, PeriodoInicio, socio.TIPO_PAGO, socio.ID);
                                    }
                                }
                            }

                            resultado = true;
                        }
                        else
                        {
                            resultado = false;
                            // Reached when no active member has this payment type.
                            mensaje = "No existe Socio para correr el proceso";
                        }

                    }
                }
                else
                {
                    resultado = false;
                    mensaje = "El periodo no existe";
                }

            }
            // The client reads resultado for success and mensaje for the reason when it fails.
            return new JsonResult { Data = new { resultado = resultado, mensaje = mensaje } };
        }

        public ActionResult ReporteEstadoCuenta()
        {
            // Gives the report form the same payment-type dropdown as GenerarEstadoCuenta.
            ViewBag.TIPOPAGO = new SelectList(db.TIPO_PAGO, "ID", "DESCRIPCION");
            return View();
        }
        /// <summary>
        /// The three period texts are resolved to IDs within TIPOPAGO. The payment type then picks
        /// the report: 1 selects rptEstadoCuenta_C and 2 selects rptEstadoCuenta_Q.
        /// </summary>
        public ActionResult rptEstadosCuenta(string PERIODOACTUALIZADO, int TIPOPAGO, int SOCIO, string PPINICIO, string PPFIN)
        {
            //Convert Periodo to ID
            var periodo = (from p in db.PERIODO where p.TIPO_PAGO == TIPOPAGO select new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList();
            string periodoActualizado = periodo.Where(p => p.Periodo == PERIODOACTUALIZADO).Select(p => p.ID).FirstOrDefault();
            string periodoInicio = periodo.Where(p => p.Periodo == PPINICIO).Select(p => p.ID).FirstOrDefault();
            string periodoFin = periodo.Where(p => p.Periodo == PPFIN).Select(p => p.ID).FirstOrDefault();

            if (TIPOPAGO == 1)
            {
                // Parameter order is updated period, start period, end period, then member ID, and
                // each is hidden from the viewer.
                var model = new rptEstadoCuenta_C(); 
                //enviar los parametros
                model.Parameters[0].Value = periodoActualizado;                        //periodo
                model.Parameters[0].Visible = false;
                model.Parameters[1].Value = periodoInicio;                            //pPeriodoInicio
                model.Parameters[1].Visible = false;
                model.Parameters[2].Value = periodoFin;                         //pPeriodoFin
                model.Parameters[2].Visible = false;
                model.Parameters[3].Value = SOCIO;                                  //pSocio
                model.Parameters[3].Visible = false; 
                return View(model);
            }
            else if (TIPOPAGO == 2)
            {
                // Takes the same four parameters in the same order as the type 1 report.
                var model = new rptEstadoCuenta_Q();
                //parametros para el reporte
                model.Parameters[0].Value = periodoActualizado;                        //periodo
                model.Parameters[0].Visible = false;
                model.Parameters[1].Value = periodoInicio;                            //pPeriodoInicio
                model.Parameters[1].Visible = false;
                model.Parameters[2].Value = periodoFin;                         //pPeriodoFin
                model.Parameters[2].Visible = false;
                model.Parameters[3].Value = SOCIO;                                  //pSocio
                model.Parameters[3].Visible = false;
                return View(model);
            }



            // Any TIPOPAGO other than 1 or 2 renders the view with no report model.
            return View();
        }



        //FIN ESTADO DE CUENTA 

        //Reporte's

        public ActionResult FormatoElaboracionDoctoLegal()
        {
            // This report is rendered without setting any parameters.
            var model = new rptFormatDoctoLegal();

            return View(model);
        }

        public ActionResult ReporteAnalisisCredito()
        {
            return View();
        }

    }

}
