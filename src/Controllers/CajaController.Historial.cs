/*
 * Cash-history actions for the Caja controller: a history page, a POST endpoint returning cash
 * rows in a date range as JSON, and a voucher dispatcher that reads a row's transaction type and
 * redirects to the voucher action for that type. Two report pages fill dropdowns or pass a report
 * object to their views. Every query goes through the controller's shared db context, which
 * Dispose releases. Small property classes for socio, loan-option and funeral-aid details close
 * the file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Models;
using static QuadeVan.Utilidades.stm3w_Enums;

namespace QuadeVan.Controllers
{
    public partial class CajaController : Controller
    {

        public ActionResult Caja_Historial()
        {
            return View();
        }
        
        [HttpPost]
        public JsonResult GetCaja(DateTime desde, DateTime hasta)
        {
            // The upper bound is exclusive, so moving it one day ahead makes the hasta day
            // inclusive when hasta is at midnight; rows at 23:59 on that day still match.
            DateTime aQueryHasta = hasta.AddDays(1);
            // Dates are built as day/month/year with no zero padding, so day 5 of month 3 yields
            // 5/3/ then the year. ANULADA maps S to Si and N to No, and passes any other value
            // through unchanged.
            var result = db.CAJA.Where(p => p.FECHA_TRANSACCION >= desde && p.FECHA_TRANSACCION < aQueryHasta)
                
                .Select(p => new
                {
                    p.ID,
                    p.CONSECUTIVO,
                    FECHA_TRANSACCION = (p.FECHA_TRANSACCION.Day) + "/" + (p.FECHA_TRANSACCION.Month) + "/" + (p.FECHA_TRANSACCION.Year),
                    TRANSACCION = p.TRANSACCION_CAJA.DESCRIPCION,
                    p.SOCIO,
                    NOMBRE = p.PERSONA.NOMBRES,
                    p.CONCEPTO,
                    ANULADA = (p.ANULADA == "S") ? "Si" : ((p.ANULADA == "N") ? "No" : p.ANULADA)

                }).ToList();

            JsonResult jr = new JsonResult();
            // The row list sits under a data property rather than at the root of the JSON.
            jr.Data = new { data = result };
            return jr;
        }
        public ActionResult Comprobante(String comprobante, String consecutivo)
        {
            // With no matching row, FirstOrDefault on an int gives 0, which matches no branch
            // below, so the plain view is returned.
            int tipoTransaccion = db.CAJA.Where(c => c.ID == comprobante && c.CONSECUTIVO == consecutivo).Select(c => c.TRANSACCION).FirstOrDefault();
            // Checks run in order and the first match wins.
            if (tipoTransaccion == 1 || tipoTransaccion == 2)
            {
                return RedirectToAction("ComprobanteDivisas", "Caja", new { comprobante = comprobante, consecutivo = consecutivo });
            }
            else if (tipoTransaccion == (int)EnumTransaccionCaja.PTA_CAJA)
            {
                return RedirectToAction("ComprobanteRecuperacion", "Caja", new { comprobante = comprobante, consecutivo = consecutivo });
            }
            else if (tipoTransaccion == (int)EnumTransaccionCaja.DEPOSITO_AHORRO || tipoTransaccion==8 || tipoTransaccion==9 || tipoTransaccion==11 || tipoTransaccion == (int)EnumTransaccionCaja.APORTACION || tipoTransaccion == 17 || tipoTransaccion == 15)
            {
                return RedirectToAction("ComprobanteAhorro", "Caja", new { comprobante = comprobante, consecutivo = consecutivo });
            }

            else if (tipoTransaccion == (int)EnumTransaccionCaja.PTA_FUNERAL)
            {
                // The full row is read again only to get TIPO for funeral transactions.
                var caja = db.CAJA.Where(c => c.ID == comprobante && c.CONSECUTIVO == consecutivo).FirstOrDefault();

                // A TIPO other than D or R leaves the switch and falls through to the plain view.
                switch (caja.TIPO)
                {
                    case "D":

                    return RedirectToAction("ComprobanteFuneralDeposito", "Caja", new { comprobante = comprobante, consecutivo = consecutivo });


                    case "R":
                        return RedirectToAction("FormatoEntregaAyudaFuneral", "Caja", new { comprobante = comprobante, consecutivo = consecutivo });
                }

            }


            return View();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The context is released only on an explicit dispose, not during finalization.
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        public ActionResult Reporte()
        {
            // Each string serves as both value and text in the select list.
            List<string> actividades = new List<string>();
            actividades.Add("Pendiente");
            actividades.Add("Pagados");

            // ID becomes the option value and DESCRIPCION the shown text.
            ViewBag.pago = new SelectList(db.TIPO_PAGO, "ID", "DESCRIPCION");
            ViewBag.Actividad = new SelectList(actividades);

            return View();
        }

        public ActionResult rptPagoAfilicacion()
        {
            // The report object is handed to the view as its model.
            rptPagosdeAfiliacion report = new rptPagosdeAfiliacion();

            return View(report);

        }





    }
    class getDetailsSocio
    {
        public int Id { get; set; }
        public string Empleado { get; set; }
        public string Name { get; set; }

        public string Cedula { get; set; }

    }
    /// <summary>
    /// Value and Text form a numeric option with a label.
    /// </summary>
    class getDetailsPrestamoCaja
    {
        public int Value { get; set; }
        public string Text { get; set; }
    }
    /// <summary>
    /// Monto_Ayuda is a decimal, while Fecha_Ocurrencia is held as a string.
    /// </summary>
    class getDetailsayudaF
    {
        public string Periodo { get; set; }
        public int Tipo_Pago { get; set; }
        public string Descripcion { get; set; }
        public string Nombre_Fallecido { get; set; }
        public string Fecha_Ocurrencia { get; set; }
        public string Parentesco { get; set; }
        public decimal Monto_Ayuda { get; set; }
    }
}
