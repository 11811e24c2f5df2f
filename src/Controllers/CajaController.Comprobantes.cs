/*
 * Serves cash-desk requests through the controller's shared db context: a POST lookup returns the
 * numbering sequence configured for a cash transaction as JSON, several actions render receipt
 * reports, and a GET action loads one cash record for a delete view. Every report action follows
 * the same pattern: it creates a report, sets the receipt and consecutive values into its first
 * two parameters, hides them, and passes the report to a view. The cash record is found by the
 * pair of id and consecutive, not by id alone.
 */
using QuadeVan.Models;
using QuadeVan.Models.ViewModels;
using System;
using System.Linq;
using System.Net;
using System.Web.Mvc;

namespace QuadeVan.Controllers
{
    public partial class CajaController : Controller
    {
        [HttpPost]
        public JsonResult GetConsecutivo(GetTcViewModel transac)
        {
            String mensaje = "";
            String consecutivo = "";
            String ult_val = "";
            bool exito = false;

            // Prefers a CAJA row tied to this exact transaction; for example, transaction "X" with
            // no row of its own falls through to the generic lookup below.
            CONSECUTIVOS consec = db.CONSECUTIVOS.Where(p => p.TRANSACCION == transac.transaccion
                  && p.TIPO == "CAJA").FirstOrDefault();
            if (consec != null)
            {
                consecutivo = consec.CONSECUTIVO;
                ult_val = consec.ULTIMO_VALOR;
                exito = true;
            }
            else
            {
                // The fallback is the CAJA row whose TRANSACCION is null, acting as the default
                // sequence shared by transactions without their own row.
                consec = db.CONSECUTIVOS.Where(p => p.TIPO == "CAJA" && p.TRANSACCION == null).FirstOrDefault();
                if (consec != null)
                {
                    consecutivo = consec.CONSECUTIVO;
                    ult_val = consec.ULTIMO_VALOR;
                    exito = true;
                }
                else
                {
                    // On failure the consecutive and last value stay empty strings, so callers
                    // must check Exito before using them.
                    exito = false;
                    mensaje = "La transacción no tiene un consecutivo configurado";
                }
            }

            // Only POST reaches this action, so the JsonResult needs no AllowGet behavior; the
            // anonymous property names are what the client reads.
            return new JsonResult { Data = new { Exito = exito, Consecutivo = consecutivo, UltimoValor = ult_val, Mensaje = mensaje } };
        }

        public ActionResult ComprobanteDivisas(string comprobante, string consecutivo)
        {
            QuadeVan.Reports.Caja.rptComprobanteDivisas rpt = new Reports.Caja.rptComprobanteDivisas();
            // Parameters are set by position, so index 0 must be the receipt and index 1 the
            // consecutive in the report's definition; reordering them there swaps the values.
            rpt.Parameters[0].Value = comprobante;
            // Hiding the parameter keeps the viewer from showing or prompting for a value that the
            // URL already supplies.
            rpt.Parameters[0].Visible = false;
            rpt.Parameters[1].Value = consecutivo;
            rpt.Parameters[1].Visible = false;

            return View(rpt);
        }

        public ActionResult ComprobanteAhorro(string comprobante, string consecutivo)
        {
            QuadeVan.Reports.Caja.rptComprobanteAhorro rpt = new Reports.Caja.rptComprobanteAhorro();
            rpt.Parameters[0].Value = comprobante;
            rpt.Parameters[0].Visible = false;
            rpt.Parameters[1].Value = consecutivo;
            rpt.Parameters[1].Visible = false;

            return View(rpt);
        }

        public ActionResult ComprobanteRecuperacion(string comprobante, string consecutivo)
        {
            QuadeVan.Reports.Caja.rptComprobanteRecuperacion rpt = new Reports.Caja.rptComprobanteRecuperacion();
            rpt.Parameters[0].Value = comprobante;
            rpt.Parameters[0].Visible = false;
            rpt.Parameters[1].Value = consecutivo;
            rpt.Parameters[1].Visible = false;

            return View(rpt);
        }

        public ActionResult ComprobanteFuneral(string comprobante, string consecutivo)
        {
            QuadeVan.Reports.Caja.rptComprobanteFuneralR rpt = new Reports.Caja.rptComprobanteFuneralR();
            rpt.Parameters[0].Value = comprobante;
            rpt.Parameters[0].Visible = false;
            rpt.Parameters[1].Value = consecutivo;
            rpt.Parameters[1].Visible = false;

            return View(rpt);
        }

        public ActionResult ComprobanteFuneralDeposito(string comprobante, string consecutivo)
        {
            QuadeVan.Reports.Caja.rptComprobanteFuneralD rpt = new Reports.Caja.rptComprobanteFuneralD();
            rpt.Parameters[0].Value = comprobante;
            rpt.Parameters[0].Visible = false;
            rpt.Parameters[1].Value = consecutivo;
            rpt.Parameters[1].Visible = false;

            return View(rpt);
        }

        public ActionResult FormatoEntregaAyudaFuneral(string comprobante, string consecutivo)
        {
            // Same two-parameter pattern, but this report comes from the Ayuda_Funeral reports
            // namespace rather than Caja.
            QuadeVan.Reports.Ayuda_Funeral.rptFormatAyudaFuneralEntrega rpt = new Reports.Ayuda_Funeral.rptFormatAyudaFuneralEntrega();
            rpt.Parameters[0].Value = comprobante;
            rpt.Parameters[0].Visible = false;
            rpt.Parameters[1].Value = consecutivo;
            rpt.Parameters[1].Visible = false;

            return View(rpt);
        }

        // GET: Caja/Delete/5
        public ActionResult Delete(string id, string consecutivo)
        {
            // Both values are required because a cash record is identified only by id and
            // consecutive together.
            if (id == null || consecutivo == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // This GET only loads the record for the view; nothing is deleted here.
            CAJA cAJA = db.CAJA.Where(p => p.ID == id && p.CONSECUTIVO == consecutivo).FirstOrDefault();
            if (cAJA == null)
            {
                return HttpNotFound();
            }
            return View(cAJA);
        }
    }
}
