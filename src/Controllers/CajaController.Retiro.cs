/*
 * Posts a cash-desk withdrawal from a CajaViewModel and answers with JSON. Retiro first finds the
 * transaction's fund, that fund's usage percentage and balances, the document number from
 * CONSECUTIVOS and the current period. It then branches on caja.transaccion: funeral-aid payment,
 * quick-credit disbursement (14), contribution withdrawal (17) and savings withdrawal (9). Each
 * branch checks its own limits, writes a CAJA header of TIPO "R" through a new QuadeVanEntities
 * context, advances the consecutive, and updates the related fund, loan, contribution or savings
 * rows, some through the controller's shared db context. The outcome travels in locals that the
 * single final return packs into JSON, except for one early return on validation errors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Models;
using Microsoft.AspNet.Identity;
using QuadeVan.Models.ViewModels;
using QuadeVan.Models.LogicaNegocio;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using static QuadeVan.Utilidades.stm3w_Enums;

namespace QuadeVan.Controllers
{
    public partial class CajaController : Controller
    {
        /// <summary>
        /// Success and failure both come back as HTTP 200 JSON; callers read the Error key, which
        /// carries bandera and is true only after a branch has finished its writes. Mensaje holds
        /// the reason when nothing was written, and ROC/Doc hold the new CAJA ID.
        /// </summary>
        [HttpPost]
        public JsonResult Retiro(CajaViewModel caja)
        {
            // Starts false and is set true only at the end of a completed write path, so any
            // branch that leaves early or is not matched reports false.
            bool bandera = false;
            // Only the validation catch appends to this; every other path replaces it with a
            // single message.
            string mensaje = "";
            string descripcion = "";
            // roc and documento both receive caj.ID once the header has been saved, so the client
            // gets the document number actually used, which may differ from the one it sent.
            string roc = "";
            string documento = "";
            // Nullable because the TIPO_FONDO columns are nullable; both are forced to 0 below
            // before any arithmetic.
            decimal? saldo_actual;
            decimal? saldo_restante;
            // Filled only by the savings branch (9), where it is written into
            // AHORRO_DETALLE.PERIODO.
            string period = "";
            // Returned under the key lobo; the funeral branch sets it only for FormaPago "E",
            // branches 14 and 9 always set it on success, and branch 17 leaves it at 0.
            int tipo_transaccion = 0;
            // Stays 0 when AlertaFondo is not called, which lets every percentage check below
            // pass.
            decimal porcentaje = 0;
            // When model binding fails, no database work happens and the response carries an empty
            // Mensaje.
            if (ModelState.IsValid)
            {
                /****Se utiliza el fondo porque en la transaccion debe mandarse la moneda con la que se realizo el retiro, es decir en dolares o cordobas*****/
                int fondo = db.TRANSACCION_CAJA.Where(f => f.ID_TRANSACCION_CAJA == caja.transaccion).Select(f => f.FONDO).FirstOrDefault();
                // If no TRANSACCION_CAJA row matches caja.transaccion, FirstOrDefault on an int
                // column yields 0 and that fund ID is used. Fund 7 skips the usage check entirely,
                // so its porcentaje stays 0 and neither the 60 nor the 100 threshold can block it.
                if(fondo != 7)//Alerta si es que el fondo tiene hasta el 100 y hasta el 60% de haber sido usado
                {
                    // The returned value is compared against 60 and 100 in every fund-limited
                    // branch; at 60 or more, those branches refuse to write anything.
                    porcentaje = AlertaFondo(fondo);
                }
                // Two separate queries on the same fund row; if the fund does not exist, both come
                // back null and become 0 below.
                saldo_restante = db.TIPO_FONDO.Where(m => m.ID == fondo).Select(m => m.SALDO_RESTANTE).FirstOrDefault();
                saldo_actual = db.TIPO_FONDO.Where(m => m.ID == fondo).Select(m => m.SALDO_ACTUAL).FirstOrDefault();
                // A null decimal? gives "" from ToString, so this is a null test: null becomes 0
                // while a real 0 stays 0.
                if (string.IsNullOrEmpty(saldo_actual.ToString())) {
                    saldo_actual = 0;
                }
                if (string.IsNullOrEmpty(saldo_restante.ToString()))
                {
                    saldo_restante = 0;
                }
                // socio is dereferenced for TIPO_PAGO and CUOTA_AHORRO without a null check, so
                // caja.socio must match an existing PERSONA.
                PERSONA socio = db.PERSONA.Where(p => p.ID == caja.socio).FirstOrDefault();
                // Looks for a consecutive bound to this transaction type first; only if none
                // exists does the next line fall back to the generic CAJA consecutive whose
                // TRANSACCION is null.
                string ultimo_valor = db.CONSECUTIVOS.Where(x => x.TIPO == "CAJA" && x.TRANSACCION == caja.transaccion).Select(p => p.ULTIMO_VALOR).FirstOrDefault();
                if (ultimo_valor == null) { ultimo_valor = db.CONSECUTIVOS.Where(x => x.TIPO == "CAJA" && x.TRANSACCION == null).Select(p => p.ULTIMO_VALOR).FirstOrDefault(); }
                // Reached when neither consecutive row exists or its value is empty; nothing is
                // written.
                if (string.IsNullOrEmpty(ultimo_valor))
                {
                    bandera = false;
                    mensaje = "Debe configurar un consecutivo para la Caja";
                }
                else
                {
                    // Both strings must be numeric or Convert.ToInt32 throws (a null string
                    // converts to 0). Example: ultimo_valor "105" and caja.ID "103" makes caja.ID
                    // "105", so the header never reuses a number at or below the stored last
                    // value.
                    if (Convert.ToInt32(ultimo_valor) > Convert.ToInt32(caja.ID))
                        caja.ID = ultimo_valor;
                    // The stored procedure resolves the period for today and the member's payment
                    // type; an empty result aborts every branch below.
                    string periodo = db.spGetPeriodo(DateTime.Now, socio.TIPO_PAGO, 1).FirstOrDefault();
                    if (string.IsNullOrEmpty(periodo))
                    {
                        mensaje = "El Periodo no existe";
                        bandera = false;
                    }
                    else
                    {
                        /****fondo 7 para prestamos*****/
                        if (caja.transaccion == (int)EnumTransaccionCaja.PTA_FUNERAL)
                        {
                            // Application to savings ("AA") is accepted only by branch 9; here it
                            // is refused before any amount is touched.
                            if (caja.FormaPago == "AA")
                            {
                                bandera = false;
                                mensaje = "Esta forma de pago no aplica para esta transacción";
                            }
                            else
                            {
                            descripcion = "Pago de Ayuda Funeral";
                            // SALDO_ACTUAL grows by the amount paid out, while SALDO_RESTANTE is
                            // reduced later. Example: saldo_actual 3000 with monto_cordoba 500
                            // gives 3500.
                            saldo_actual = Convert.ToDecimal(saldo_actual) + caja.monto_cordoba; //es el monto de la ayuda funeral

                            // These checks overlap. At 75, the first sets the 60% message, the
                            // second is false and the else-if (<60) is false, so nothing is
                            // written. At 100, the second overwrites the message with the
                            // exhausted one. Only values below 60 reach the write.
                            if (porcentaje >= 60)
                            {
                                bandera = false;
                                mensaje = "El fondo para esta transacción ya agoto su 60%, favor proceda a realizar un reembolso para continuar";
                            }
                            if (porcentaje >= 100)
                            {
                                bandera = false;
                                mensaje = "El fondo para esta transacción ya se agoto, favor proceda a realizar un reembolso para continuar";
                            }
                            else if (porcentaje < 60)
                            {
                                // At least one pending funeral-aid item is required; an empty list
                                // returns "No hay ayuda funeral que pagar" without writing.
                                if (caja.helpfuneral.Count > 0)
                                {
                                    // This branch uses its own context and an explicit database
                                    // transaction, so the header, consecutive, denominations, fund
                                    // and funeral rows are committed or rolled back together.
                                    using (var context = new QuadeVanEntities())
                                    {
                                        //CAJA HEADER
                                        CAJA caj = new CAJA()
                                        {
                                            ID = caja.ID,
                                            CONSECUTIVO = caja.consecutivo,
                                            TRANSACCION = caja.transaccion,
                                            FONDO = fondo,
                                            TIPO_CAMBIO = caja.tc,
                                            SOCIO = caja.socio,
                                            CORDOBA = caja.monto_cordoba,
                                            DOLAR = caja.monto_dolar,
                                            NUMERO_DEPOSITO = caja.minuta,
                                            FECHA_DEPOSITO = caja.fecha_minuta,
                                            CONCEPTO = caja.concepto,
                                            ANULADA = "N",
                                            USUARIO_CREACION = User.Identity.GetUserName(),
                                            FECHA_CREACION = DateTime.Now,
                                            FECHA_TRANSACCION = DateTime.Now,
                                            TIPO = "R",
                                            
                                        };
                                        // Only queued here; the insert happens at the first
                                        // SaveChanges inside the transaction, so a failure there
                                        // is caught and rolled back.
                                        context.CAJA.Add(caj);
                                        using (var transaccion = context.Database.BeginTransaction())
                                        {
                                            try
                                            {
                                                // The header is saved first because caj.ID is needed
                                                // for roc, for the denomination rows and for the
                                                // funeral rows' ROC.
                                                context.SaveChanges();
                                                roc = caj.ID;
                                                documento = caj.ID;
                                                // The next document code is derived from the ID just
                                                // used and stored as the consecutive's ULTIMO_VALOR,
                                                // so the next withdrawal starts from it.
                                                string sig = SolicitudLogic.ProximoCodigo(caja.ID, caja.ID.Length + 1);
                                                // The row is found by caja.consecutivo, not by the
                                                // TIPO/TRANSACCION lookup above. If nothing matches,
                                                // proximo is null and context.Entry throws.
                                                var proximo = context.CONSECUTIVOS.Where(p => p.CONSECUTIVO == caja.consecutivo).FirstOrDefault();
                                                context.Entry(proximo).State = EntityState.Modified;
                                                proximo.ULTIMO_VALOR = sig;
                                                context.SaveChanges();
                                                // Denomination detail and the fund balance update
                                                // happen only for cash payment "E"; for any other
                                                // form of payment the fund is left unchanged and
                                                // tipo_transaccion stays 0.
                                                if (caja.FormaPago == "E")
                                                {
                                                    // Delivered notes and coins are stored as
                                                    // DENOMINACION_CAJA rows tied to caj.ID, each saved
                                                    // on its own inside the same transaction.
                                                    if (caja.Denominaciones_Entregadas != null)
                                                    {
                                                        foreach (var d in caja.Denominaciones_Entregadas)
                                                        {
                                                            Int32 cantidad = d.CANTIDAD;
                                                            // An int's string is never empty, so the effective
                                                            // filter is CANTIDAD > 0; zero and negative counts
                                                            // are skipped.
                                                            if (!string.IsNullOrEmpty(cantidad.ToString()) && d.CANTIDAD > 0)
                                                            {
                                                                //Entregada
                                                                DENOMINACION_CAJA den = new DENOMINACION_CAJA()
                                                                {
                                                                    TRANSACCION_CAJA = caja.transaccion,
                                                                    ID_CAJA = caj.ID,
                                                                    CONSECUTIVO = caja.consecutivo,
                                                                    DENOMINACION = d.DENOMINACION,
                                                                    FECHA_TRANSACCION = DateTime.Now,
                                                                    CANTIDAD = d.CANTIDAD,
                                                                    FECHA_CREACION = DateTime.Now,
                                                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                                                    RECIBIDA = d.RECIBIDA,
                                                                    ENTREGADA = d.ENTREGADA
                                                                };
                                                                context.DENOMINACION_CAJA.Add(den);
                                                                context.SaveChanges();
                                                            }
                                                        }
                                                    }
                                                    // Received denominations go into the same table;
                                                    // RECIBIDA and ENTREGADA are copied from the item to
                                                    // tell the two apart.
                                                    if (caja.Denominaciones_Recibidas != null)
                                                    {
                                                        foreach (var d in caja.Denominaciones_Recibidas)
                                                        {
                                                            Int32 cantidad = d.CANTIDAD;
                                                            if (!string.IsNullOrEmpty(cantidad.ToString()) && d.CANTIDAD > 0)
                                                            {
                                                                //Recibida
                                                                DENOMINACION_CAJA den = new DENOMINACION_CAJA()
                                                                {
                                                                    TRANSACCION_CAJA = caja.transaccion,
                                                                    ID_CAJA = caj.ID,
                                                                    CONSECUTIVO = caja.consecutivo,
                                                                    DENOMINACION = d.DENOMINACION,
                                                                    FECHA_TRANSACCION = DateTime.Now,
                                                                    CANTIDAD = d.CANTIDAD,
                                                                    FECHA_CREACION = DateTime.Now,
                                                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                                                    RECIBIDA = d.RECIBIDA,
                                                                    ENTREGADA = d.ENTREGADA
                                                                };
                                                                context.DENOMINACION_CAJA.Add(den);
                                                                context.SaveChanges();
                                                            }
                                                        }
                                                    }
                                                    // The fund is reloaded in this context so its update
                                                    // joins the transaction; Find returns null if the
                                                    // fund ID is missing.
                                                    var tipoFondo = context.TIPO_FONDO.Find(fondo);
                                                    tipoFondo.SALDO_ACTUAL = saldo_actual;
                                                    // Example: saldo_restante 2000 with monto_cordoba
                                                    // 500 leaves 1500, while SALDO_ACTUAL was already
                                                    // raised to saldo_actual + 500.
                                                    tipoFondo.SALDO_RESTANTE = saldo_restante - caja.monto_cordoba;
                                                    context.Entry(tipoFondo).State = EntityState.Modified;
                                                    context.SaveChanges();
                                                    tipo_transaccion = caja.transaccion;
                                                }
                                                // Marks each selected funeral-aid item as applied,
                                                // linking it to this receipt through ROC and
                                                // CONSECUTIVO.
                                                foreach (var ayuda in caja.helpfuneral)
                                                {
                                                    // Find takes the composite key in the entity's key
                                                    // order (period, member the event happened to,
                                                    // payment type); a missing row is skipped without an
                                                    // error.
                                                    AYUDA_FUNERAL ayuda_funeral = context.AYUDA_FUNERAL.Find(ayuda.PERIODO, caja.socio_ocurrencia, ayuda.TIPO_PAGO);
                                                    if(ayuda_funeral != null)
                                                    {
                                                        context.Entry(ayuda_funeral).State = EntityState.Modified;
                                                        ayuda_funeral.APLICADO = "S";
                                                        ayuda_funeral.FECHA_APLICACION = DateTime.Now;
                                                        ayuda_funeral.USUARIO_APLICO = User.Identity.GetUserName();
                                                        ayuda_funeral.ROC = roc;
                                                        ayuda_funeral.CONSECUTIVO = caja.consecutivo;
                                                        context.SaveChanges();
                                                    }
  
                                                }
                                                // Set before Commit; if Commit itself throws, the
                                                // exception leaves the method rather than reaching
                                                // this catch.
                                                bandera = true;
                                                transaccion.Commit();
                                            }
                                            catch (DbEntityValidationException ex)
                                            {
                                                // Only entity validation errors are caught here;
                                                // they undo every save made inside the transaction
                                                // before the message is built.
                                                transaccion.Rollback();
                                                foreach (DbEntityValidationResult item in ex.EntityValidationErrors)
                                                {
                                                    DbEntityEntry entry = item.Entry;
                                                    string entityTypeName = entry.Entity.GetType().Name;

                                                    foreach (DbValidationError subItem in item.ValidationErrors)
                                                    {
                                                        // Each failed property adds one text like "Error 'X'
                                                        // occurred in CAJA at CONCEPTO", all concatenated
                                                        // with no separator.
                                                        string message = string.Format("Error '{0}' occurred in {1} at {2}",
                                                                 subItem.ErrorMessage, entityTypeName, subItem.PropertyName);
                                                        mensaje += message;
                                                    }
                                                }
                                                bandera = false;
                                                // Early return so the failure message is not
                                                // replaced; roc and documento may already hold the
                                                // rolled-back ID.
                                                return new JsonResult() { Data = new { Error = bandera, Mensaje = mensaje, ROC = roc, Doc = documento, periodo = descripcion, lobo = tipo_transaccion, consecu = caja.consecutivo } };
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Reached only when the fund check passed but the request
                                    // carried no funeral-aid items.
                                    bandera = false;
                                    mensaje = "No hay ayuda funeral que pagar";
                                }
                            }
                        }
                        }
                        // This is a separate if, not an else-if of the funeral check, so it is
                        // evaluated after that branch as well; the 17 and 9 branches below are its
                        // else-ifs.
                        if (caja.transaccion == 14)//para el fondo de retiro de creditos rapidos
                        {
                            // Application to savings is refused for the quick-credit fund.
                            if (caja.FormaPago == "AA")
                            {
                                bandera = false;
                                mensaje = "Esta forma de pago no aplica para esta transacción";
                            }
                            else
                            {
                                descripcion = "Retiro de Caja Rapida";
                                // This fund moves in dollars, so both balances change by
                                // monto_dolar instead of monto_cordoba.
                                saldo_actual = Convert.ToDecimal(saldo_actual) + caja.monto_dolar;

                            // Same overlapping thresholds as the funeral branch: at 60 or more
                            // nothing is written, and at 100 or more the exhausted message wins.
                            if (porcentaje >= 60)
                            {
                                bandera = false;
                                mensaje = "El fondo para esta transacción ya agoto su 60%, favor proceda a realizar un reembolso para continuar";
                            }
                            if (porcentaje >= 100)
                            {
                                bandera = false;
                                mensaje = "El fondo para esta transacción ya se agoto, favor proceda a realizar un reembolso para continuar";
                            }
                            else if (porcentaje < 60)
                                {
                                    // No explicit transaction here: the header and detail are
                                    // saved in one SaveChanges, and the later fund and loan
                                    // updates are saved separately.
                                    using (var context = new QuadeVanEntities())
                                    {
                                        //CAJA HEADER
                                        CAJA caj = new CAJA()
                                        {
                                            ID = caja.ID,
                                            CONSECUTIVO = caja.consecutivo,
                                            TRANSACCION = caja.transaccion,
                                            FONDO = fondo,
                                            TIPO_CAMBIO = caja.tc,
                                            SOCIO = caja.socio,
                                            CORDOBA = caja.monto_cordoba,
                                            DOLAR = caja.monto_dolar,
                                            NUMERO_DEPOSITO = caja.minuta,
                                            FECHA_DEPOSITO = caja.fecha_minuta,
                                            CONCEPTO = caja.concepto,
                                            ANULADA = "N",
                                            USUARIO_CREACION = User.Identity.GetUserName(),
                                            FECHA_CREACION = DateTime.Now,
                                            FECHA_TRANSACCION = DateTime.Now,
                                            TIPO = "R",
                                        };
                                        // The detail ties the disbursed amount to the loan in
                                        // caja.prestamo; SALDO_ACTUAL starts equal to the full
                                        // amount because nothing has been repaid yet.
                                        CAJA_DETALLE det = new CAJA_DETALLE()
                                        {
                                            ID_CAJA = caja.ID,
                                            CONSECUTIVO = caja.consecutivo,
                                            TRANSACCION_CAJA = 0,
                                            CUOTA = Convert.ToInt32(caja.cant_cuotas),
                                            CANTIDAD = caja.monto_dolar,
                                            INTERES = 0,
                                            SALDO_ACTUAL = caja.monto_dolar,
                                            PRESTAMO = caja.prestamo,
                                        };
                                        context.CAJA.Add(caj);
                                        context.CAJA_DETALLE.Add(det);
                                        // Saves header and detail together, so either both are
                                        // inserted or neither is.
                                        context.SaveChanges();
                                        // Advances the CAJA consecutive for this transaction after
                                        // the header exists.
                                        SolicitudLogic.ActualizarConsecutivo(caj.ID, "CAJA", caja.transaccion, caja.consecutivo);
                                        roc = caj.ID;
                                        documento = caj.ID;
                                        // The fund and the loan are updated through the
                                        // controller's db context, separate from context above,
                                        // each with its own SaveChanges.
                                        var tipoFondo = db.TIPO_FONDO.Find(fondo);
                                        tipoFondo.SALDO_ACTUAL = saldo_actual;
                                        // Example: saldo_restante 1000 with monto_dolar 200 leaves
                                        // 800.
                                        tipoFondo.SALDO_RESTANTE = saldo_restante - caja.monto_dolar;
                                        db.Entry(tipoFondo).State = EntityState.Modified;
                                        db.SaveChanges();
                                        tipo_transaccion = caja.transaccion;
                                        // Flags the loan as disbursed; caja.prestamo must exist,
                                        // because credito is used without a null check.
                                        PRESTAMO credito = db.PRESTAMO.Find(caja.prestamo);
                                        credito.DESEMBOLSO = "S";
                                        db.Entry(credito).State = EntityState.Modified;
                                        db.SaveChanges();
                                        bandera = true;
                                    }
                                }
                            }
                        }
                        else if (caja.transaccion == 17)//para el fondo de retiro de aportaciones
                        {
                            // Sum of paid contribution installments; it stays 0 when no paid rows
                            // exist.
                            decimal totalAportado = 0;
                            // Application to savings is refused for contribution withdrawals.
                            if (caja.FormaPago == "AA")
                            {
                                bandera = false;
                                mensaje = "Esta forma de pago no aplica para esta transacción";
                            }
                            else
                            {
                                descripcion = "Retiro de Aportaciones";
                                // The fund is charged in córdobas, matching the contribution
                                // amounts it is compared against below.
                                saldo_actual = Convert.ToDecimal(saldo_actual) + caja.monto_cordoba; //es la cantidad de cordobas que va a retirar

                            // Same overlapping thresholds: only porcentaje below 60 reaches the
                            // contribution check.
                            if (porcentaje >= 60)
                            {
                                bandera = false;
                                mensaje = "El fondo para esta transacción ya agoto su 60%, favor proceda a realizar un reembolso para continuar";
                            }
                            if (porcentaje >= 100)
                            {
                                bandera = false;
                                mensaje = "El fondo para esta transacción ya se agoto, favor proceda a realizar un reembolso para continuar";
                            }
                            else if (porcentaje < 60)
                                {
                                    //Consultar total de aportado
                                    List<decimal> Lst_Detalle = db.APORTACION_DETALLE.Where(p =>
                                    p.APORTACION == caja.aportacion && p.PAGADO == "S").Select(p => p.MONTO).ToList();
                                    // Available = paid installments minus previous withdrawals.
                                    // Example: total 5000 and RETIROS 1200 leave 3800, so a
                                    // request of 4000 is refused and 3800 is accepted.
                                    // caja.aportacion must exist, because RETIROS is read without
                                    // a null check.
                                    if (Lst_Detalle.Count > 0) { totalAportado = Lst_Detalle.Sum(); }

                                    /*******Verificar que el monto retirado sea menor al que se tiene de aportacion*********/
                                    if (caja.monto_cordoba > totalAportado - db.APORTACION.Find(caja.aportacion).RETIROS)
                                    {
                                        bandera = false;
                                        // The message reports the gross total paid, not the amount
                                        // still available after earlier withdrawals.
                                        mensaje = "El monto es mayor que el total de aportacion del socio:" + totalAportado;
                                    }
                                    else
                                    {
                                        // Header and detail are saved together; the contribution
                                        // and fund updates after them go through db with separate
                                        // saves.
                                        using (var context = new QuadeVanEntities())
                                        {
                                            //CAJA HEADER
                                            CAJA caj = new CAJA()
                                            {
                                                ID = caja.ID,
                                                CONSECUTIVO = caja.consecutivo,
                                                TRANSACCION = caja.transaccion,
                                                FONDO = fondo,
                                                TIPO_CAMBIO = caja.tc,
                                                SOCIO = caja.socio,
                                                CORDOBA = caja.monto_cordoba,
                                                DOLAR = caja.monto_dolar,
                                                NUMERO_DEPOSITO = caja.minuta,
                                                FECHA_DEPOSITO = caja.fecha_minuta,
                                                CONCEPTO = caja.concepto,
                                                ANULADA = "N",
                                                USUARIO_CREACION = User.Identity.GetUserName(),
                                                FECHA_CREACION = DateTime.Now,
                                                FECHA_TRANSACCION = DateTime.Now,
                                                TIPO = "R",
                                            };
                                            // CUOTA and SALDO_ACTUAL are 0 and APORTACION links
                                            // the detail to the contribution being drawn on,
                                            // instead of a loan.
                                            CAJA_DETALLE det = new CAJA_DETALLE()
                                            {
                                                ID_CAJA = caja.ID,
                                                CONSECUTIVO = caja.consecutivo,
                                                TRANSACCION_CAJA = 0,
                                                CUOTA = 0,
                                                CANTIDAD = caja.monto_cordoba,
                                                INTERES = 0,
                                                SALDO_ACTUAL = 0,
                                                APORTACION = caja.aportacion,
                                            };
                                            context.CAJA.Add(caj);
                                            context.CAJA_DETALLE.Add(det);
                                            context.SaveChanges();
                                            // Advances the consecutive only after the header has
                                            // been inserted.
                                            SolicitudLogic.ActualizarConsecutivo(caj.ID, "CAJA", caja.transaccion, caja.consecutivo);
                                            roc = caj.ID;
                                            documento = caj.ID;

                                            // Accumulating RETIROS is what shrinks the available
                                            // amount in the check above for the next withdrawal.
                                            var aportacion = db.APORTACION.Find(caja.aportacion);
                                            aportacion.RETIROS = aportacion.RETIROS + caja.monto_cordoba;
                                            db.Entry(aportacion).State = EntityState.Modified;
                                            db.SaveChanges();
                                            // Example: saldo_restante 4000 with monto_cordoba 800
                                            // leaves 3200.
                                            var tipoFondo = db.TIPO_FONDO.Find(fondo);
                                            tipoFondo.SALDO_ACTUAL = saldo_actual;
                                            tipoFondo.SALDO_RESTANTE = saldo_restante - caja.monto_cordoba;
                                            db.Entry(tipoFondo).State = EntityState.Modified;
                                            db.SaveChanges();
                                            // tipo_transaccion is not set on this path, so the
                                            // response returns lobo = 0.
                                            bandera = true;
                                        }
                                    }
                                }
                            }
                        }
                        else if (caja.transaccion == 9)//retiro de caja de ahorro para el socio
                        {
                            // Holds 0.25 when the member has a loan and 0.9 when not; it caps
                            // monto_dolar against total savings.
                            decimal porcentaje_retiro = 0;
                            // Savings withdrawals accept only "AA"; no fund percentage is checked
                            // and no TIPO_FONDO balance is changed in this branch.
                            if (caja.FormaPago == "AA")
                            {
                                /******Verificar cuanto tiene el socio de total que podria sacar por ahorros y aportacion*********/
                                period = db.spGetPeriodo(DateTime.Now, socio.TIPO_PAGO, 1).FirstOrDefault();
                                // Same stored procedure call as before, so this normally matches
                                // the period already checked; it is kept in period for the savings
                                // detail row.
                                if (string.IsNullOrEmpty(period))
                                {
                                    bandera = false;
                                    mensaje = "El periodo no existe";
                                }
                                else
                                {
                                    // All three amounts come from SolicitudLogic for this member;
                                    // the contribution amount is for the current period only.
                                    decimal montoPrestamo = SolicitudLogic.MontoPrestamo(caja.socio);
                                    decimal montoAhorro = SolicitudLogic.Ahorros(caja.socio);
                                    decimal montoAportacion = SolicitudLogic.AportacionesPeriodo(caja.socio, period);
                                    // Debts plus commitments: outstanding loan, this period's
                                    // contribution and the member's fixed savings installment.
                                    decimal sumaTotal = montoPrestamo + montoAportacion + socio.CUOTA_AHORRO;

                                    // With no outstanding loan, the debt comparison is skipped and
                                    // the 90% cap applies instead.
                                    if (montoPrestamo > 0)
                                    {
                                        // A withdrawal is allowed only while savings exceed total
                                        // obligations; equality also refuses it.
                                        if (sumaTotal >= montoAhorro)
                                        {
                                            bandera = false;
                                            mensaje = "Las deudas del socio son mayores que sus ahorros";
                                        }
                                        else
                                        {
                                            porcentaje_retiro = 0.25m;
                                            // Example: savings 2000, loan 500, contribution 100,
                                            // installment 50 gives obligations 650 < 2000 and a
                                            // cap of 500, so 600 is refused and 500 is accepted.
                                            decimal maximoretirar = montoAhorro * porcentaje_retiro;
                                            if (caja.monto_dolar > maximoretirar)
                                            {
                                                bandera = false;
                                                mensaje = "El monto maximo a retirar solo cubre el 25% de sus ahorros que es: " + maximoretirar;
                                            }
                                            else
                                            {
                                                // No explicit transaction: the header is saved
                                                // first, then the savings movement and balance
                                                // change in a second SaveChanges.
                                                using (var context = new QuadeVanEntities())
                                                {
                                                    //CAJA HEADER
                                                    CAJA caj = new CAJA()
                                                    {
                                                        ID = caja.ID,
                                                        CONSECUTIVO = caja.consecutivo,
                                                        TRANSACCION = caja.transaccion,
                                                        FONDO = fondo,
                                                        TIPO_CAMBIO = caja.tc,
                                                        SOCIO = caja.socio,
                                                        CORDOBA = caja.monto_cordoba,
                                                        DOLAR = caja.monto_dolar,
                                                        NUMERO_DEPOSITO = caja.minuta,
                                                        FECHA_DEPOSITO = caja.fecha_minuta,
                                                        CONCEPTO = caja.concepto,
                                                        ANULADA = "N",
                                                        USUARIO_CREACION = User.Identity.GetUserName(),
                                                        FECHA_CREACION = DateTime.Now,
                                                        FECHA_TRANSACCION = DateTime.Now,
                                                        TIPO = "R",
                                                    };

                                                    context.CAJA.Add(caj);
                                                    context.SaveChanges();
                                                    // The consecutive is advanced as soon as the header
                                                    // exists, before the savings movement is written.
                                                    SolicitudLogic.ActualizarConsecutivo(caj.ID, "CAJA", caja.transaccion, caja.consecutivo);
                                                    tipo_transaccion = caja.transaccion;
                                                    roc = caj.ID;
                                                    documento = caj.ID;
                                                    // Looks up the member's savings account through db;
                                                    // with no account, FirstOrDefault gives the key
                                                    // type's default value.
                                                    var ahorro = db.AHORRO.Where(a => a.SOCIO == caja.socio).Select(a => a.ID).FirstOrDefault();
                                                    // TRANSACCION "S" marks this as a movement out of
                                                    // savings, in currency 1 for the dollar amount,
                                                    // linked back to the receipt through ROC.
                                                    AHORRO_DETALLE detalle = new AHORRO_DETALLE()
                                                    {
                                                        AHORRO = ahorro,
                                                        TRANSACCION = "S",
                                                        MONTO = caja.monto_dolar,
                                                        MONEDA = 1,
                                                        FECHA_TRANSACCION = DateTime.Now,
                                                        EXTRAORDINARIO = false,
                                                        USUARIO_TRANSACCION = User.Identity.GetUserName(),
                                                        ROC = caj.ID,
                                                        CONSECUTIVO = caja.consecutivo,
                                                        TRANSACCION_CAJA = caja.transaccion,
                                                        PERIODO = period,
                                                        CONCEPTO = "Retiro de Ahorro del 25% de su totalidad"
                                                    };
                                                    context.AHORRO_DETALLE.Add(detalle);
                                                    // The balance is reduced in the same context as the
                                                    // detail, so both are saved by the next SaveChanges;
                                                    // Find returns null if the account is missing.
                                                    context.AHORRO.Find(ahorro).SALDO_ACTUAL -= caja.monto_dolar;
                                                    context.SaveChanges();
                                                    bandera = true;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        porcentaje_retiro = 0.9m;
                                        // Example: savings 2000 gives a cap of 1800; 1900 is
                                        // refused with the cap in the message, and 1800 is
                                        // accepted.
                                        decimal maximoretirar = montoAhorro * porcentaje_retiro;//Para obtener el 90%
                                        if (caja.monto_dolar > maximoretirar)
                                        {
                                            bandera = false;
                                            mensaje = "El monto maximo a retirar solo cubre el 90% de sus ahorros que es: " + maximoretirar;
                                        }
                                        else
                                        {
                                            // Same write sequence as the 25% branch; only the
                                            // concept text for the savings movement differs.
                                            using (var context = new QuadeVanEntities())
                                            {
                                                //CAJA HEADER
                                                CAJA caj = new CAJA()
                                                {
                                                    ID = caja.ID,
                                                    CONSECUTIVO = caja.consecutivo,
                                                    TRANSACCION = caja.transaccion,
                                                    FONDO = fondo,
                                                    TIPO_CAMBIO = caja.tc,
                                                    SOCIO = caja.socio,
                                                    CORDOBA = caja.monto_cordoba,
                                                    DOLAR = caja.monto_dolar,
                                                    NUMERO_DEPOSITO = caja.minuta,
                                                    FECHA_DEPOSITO = caja.fecha_minuta,
                                                    CONCEPTO = caja.concepto,
                                                    ANULADA = "N",
                                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                                    FECHA_CREACION = DateTime.Now,
                                                    FECHA_TRANSACCION = DateTime.Now,
                                                    TIPO = "R",
                                                };

                                                context.CAJA.Add(caj);
                                                context.SaveChanges();
                                                SolicitudLogic.ActualizarConsecutivo(caj.ID, "CAJA", caja.transaccion, caja.consecutivo);
                                                tipo_transaccion = caja.transaccion;
                                                roc = caj.ID;
                                                documento = caj.ID;
                                                var ahorro = db.AHORRO.Where(a => a.SOCIO == caja.socio).Select(a => a.ID).FirstOrDefault();
                                                AHORRO_DETALLE detalle = new AHORRO_DETALLE()
                                                {
                                                    AHORRO = ahorro,
                                                    TRANSACCION = "S",
                                                    MONTO = caja.monto_dolar,
                                                    MONEDA = 1,
                                                    FECHA_TRANSACCION = DateTime.Now,
                                                    EXTRAORDINARIO = false,
                                                    USUARIO_TRANSACCION = User.Identity.GetUserName(),
                                                    ROC = caj.ID,
                                                    CONSECUTIVO = caja.consecutivo,
                                                    TRANSACCION_CAJA = caja.transaccion,
                                                    PERIODO = period,
                                                    CONCEPTO = "Retiro de Ahorro del 90% de su totalidad"
                                                };
                                                context.AHORRO_DETALLE.Add(detalle);
                                                context.AHORRO.Find(ahorro).SALDO_ACTUAL -= caja.monto_dolar;
                                                context.SaveChanges();
                                                bandera = true;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Any form of payment other than "AA" is refused for savings
                                // withdrawals.
                                bandera = false;
                                mensaje = "Solo la forma de pago Aplicación de ahorro, aplic a aesta transacción";
                            }
                        }
                    }
                }
            }
            else
            {
                // Invalid model: no message is set, so the client gets Error false with an empty
                // Mensaje.
                bandera = false;
            }
            // Single exit for all paths except the validation catch; descripcion goes out under
            // the key periodo and caja.consecutivo is echoed back as consecu.
            return new JsonResult() { Data = new { Error = bandera, Mensaje = mensaje, ROC = roc, Doc = documento, periodo = descripcion, lobo = tipo_transaccion, consecu = caja.consecutivo } };
        }

        /// <summary>
        /// Flattens each DataRow into an anonymous object with typed fields, returned as
        /// List&lt;object&gt; so the shape can be serialized without a named type.
        /// </summary>
        List<Object> GetListByDataTable(System.Data.DataTable dt)
        {
            // Each of ID, TRANSACCION_CAJA, CUOTA, CANTIDAD and PRESTAMO must exist and be
            // non-null, since Convert.ToInt32 and Convert.ToDecimal throw InvalidCastException on
            // DBNull; APORTACION is always DBNull.Value.
            var n = (from rw in dt.AsEnumerable() select new { ID = Convert.ToInt32(rw["ID"]), TRANSACCION_CAJA = Convert.ToInt32(rw["TRANSACCION_CAJA"]), CUOTA = Convert.ToInt32(rw["CUOTA"]), CANTIDAD = Convert.ToDecimal(rw["CANTIDAD"]), PRESTAMO = Convert.ToInt32(rw["PRESTAMO"]), APORTACION = DBNull.Value }).ToList();
            // The identity converter only widens the list of anonymous objects to List<object>;
            // the items are unchanged.
            return n.ConvertAll(new Converter<object, object>(o => o));
        }
    }
}
