/*
 * Handles loan actions restricted to the Administrador role: saving edits posted from the edit
 * form, showing the delete view, and recording a disbursement. Edit writes the bound loan back
 * through the shared db context, or rebuilds four dropdown lists and redisplays the form when
 * validation fails. The disbursement post inserts a DESEMBOLSO row through a separate context,
 * sets the related loan's DESEMBOLSO flag through db, and answers with JSON.
 */
using System;
using System.Web.Mvc;
using QuadeVan.Models;
using Microsoft.AspNet.Identity;

namespace QuadeVan.Controllers
{
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public partial class PrestamosController : Controller
    {
        [HttpPost]
        public ActionResult Edit([Bind(Include = "ID,SOLICITUD,SOCIO,FIADOR,TIPO_PRESTAMO,FECHA_INICIO,FECHA_FIN,MONTO,PLAZO,MONEDA,RAZON,REFERENCIA,ESTADO,INTERES_PRINCIPAL,TASA_INTERES,TOTAL,DESEMBOLSO,TIPO_PAGO,PERIODO,TIPO_DEDUCCION,FECHA_PAGO,CAMBIO_FIADOR,REESTRUCTURACION,RETIRO,PRESTAMO_OLD,USUARIO_CREACION,FECHA_CREACION,USUARIO_MODIFICACION,FECHA_MODIFICACION")] PRESTAMO pRESTAMO)
        {
            if (ModelState.IsValid)
            {
                // Attaching the posted object as Modified updates the row matched by ID without
                // loading it first.
                db.Entry(pRESTAMO).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            // The lists are rebuilt because ViewBag does not carry over from the original GET;
            // each one preselects the loan's current key value.
            ViewBag.ESTADO = new SelectList(db.ESTADO_PRESTAMO, "ID", "DESCRIPCION", pRESTAMO.ESTADO);
            ViewBag.SOLICITUD = new SelectList(db.PRESTAMO_SOLICITUD, "ID", "RAZON", pRESTAMO.SOLICITUD);
            ViewBag.REFERENCIA = new SelectList(db.REFERENCIA_PRESTAMO, "ID", "DESCRIPCION", pRESTAMO.REFERENCIA);
            ViewBag.TIPO_PRESTAMO = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION", pRESTAMO.TIPO_PRESTAMO);
            return View(pRESTAMO);
        }
        public ActionResult Delete(int? id)
        {
            // A missing id gives 400, and an id with no matching loan gives 404.
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            PRESTAMO pRESTAMO = db.PRESTAMO.Find(id);
            if (pRESTAMO == null)
            {
                return HttpNotFound();
            }
            return View(pRESTAMO);
        }

        public ActionResult Desembolso()
        {
            return View();
        }

        [HttpPost]
        public JsonResult Desembolso(DESEMBOLSO desembolso)
        {
            bool Esvalido = false;
            string mensaje = "";
            int ID = 0;
            if (ModelState.IsValid)
            {
                using (QuadeVanEntities dc = new QuadeVanEntities())
                {
                
                    // Dates and user names are set here on the server, replacing any values that
                    // were posted.
                    desembolso.FECHA_DESEMBOLSO = DateTime.Now;
                    desembolso.FECHA_CREACION = DateTime.Now;
                    desembolso.USUARIO_CREACION = User.Identity.GetUserName();
                    desembolso.USUARIO_DESEMBOLSO = User.Identity.GetUserName();

                    dc.DESEMBOLSO.Add(desembolso);
                    // This insert is committed in its own context before the loan update below,
                    // which is saved separately through db.
                    dc.SaveChanges();

                    ID = desembolso.PRESTAMO;
                    PRESTAMO prestamo = db.PRESTAMO.Find(desembolso.PRESTAMO);
                    prestamo.DESEMBOLSO = "S";
                    prestamo.FECHA_MODIFICACION = DateTime.Now;
                    prestamo.USUARIO_MODIFICACION = User.Identity.GetUserName();
                    db.Entry(prestamo).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                    Esvalido = true;
                    
                }
            }
            else
            {
                Esvalido = false;
                mensaje = "Debe llenar Todos los campos requeridos";
            }
            // On success Esvalido is true, mensaje is empty and id is the loan key; on invalid
            // input Esvalido is false, a message is set and id stays 0.
            return new JsonResult { Data = new { Esvalido = Esvalido, mensaje = mensaje,id = ID} };
        }
        public ActionResult Cambio_Fiador()
        {
            return View();
        }


    }
}
