/*
 * Replaces the guarantor on an existing loan by closing that loan and creating a new one that
 * carries over only its unpaid installments under the new guarantor. ChangeFiador first runs a
 * chain of checks on the request: ownership, a distinct guarantor, guarantor seniority and how
 * many active loans that pair already shares. Only when all of them pass does it rebuild the
 * schedule and write both loans in one database transaction. The outcome is returned as JSON with
 * a success flag, a message and the new loan ID. Reestructuracion only prepares a loan-type
 * dropdown and returns its view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
//Agrege Librerias de usuario 24/10/2019
using QuadeVan.Models;
using QuadeVan.Models.ViewModels;

namespace QuadeVan.Controllers
{
    public partial class PrestamosController : Controller
    {

        /// <summary>
        /// Each failed check sets a specific message and leaves prestamo_new at 0, so the client
        /// can tell a rejection from a created loan by the Prestamo field of the JSON result.
        /// </summary>
        [HttpPost]
        public JsonResult ChangeFiador(CambioFiadorViewModel change)
        {
            bool IsSuccess = false;
            var Msg = "";
            var prestamo_new = 0;
            // Staging table for the rebuilt schedule; the column order matters because the rows
            // are read back by position (row[1]..row[10]) when they are turned into
            // PRESTAMO_DETALLE entities.
            DataTable dt = new DataTable();
            // Declare DataColumn and DataRow variables.
            DataColumn Col_PRESTAMO = dt.Columns.Add("PRESTAMO", typeof(int));
            DataColumn Col_FECHA = dt.Columns.Add("FECHA", typeof(DateTime));
            DataColumn Col_SALDO_PRINCIPAL = dt.Columns.Add("SALDO_PRINCIPAL", typeof(Decimal));
            DataColumn Col_CUOTA = dt.Columns.Add("CUOTA", typeof(Decimal));
            DataColumn Col_CANT_CUOTA = dt.Columns.Add("CANT_CUOTA", typeof(int));
            DataColumn Col_INTERES = dt.Columns.Add("INTERES", typeof(Decimal));
            DataColumn Col_AMORTIZACION = dt.Columns.Add("AMORTIZACION", typeof(Decimal));
            DataColumn Col_FECHA_CREACION = dt.Columns.Add("FECHA_CREACION", typeof(DateTime));
            DataColumn Col_USUARIO_CREACION = dt.Columns.Add("USUARIO_CREACION", typeof(String));
            DataColumn Col_PAGADA = dt.Columns.Add("PAGADA", typeof(String));

            DataColumn Col_APLICA_INTERES = dt.Columns.Add("APLICA_INTERES", typeof(bool));

            // fechaPrimeraCuota ends up as the date of the earliest unpaid installment and becomes
            // both FECHA_INICIO and FECHA_PAGO of the new loan.
            DateTime fechaPrimeraCuota = new DateTime();
            DateTime FechaVencimiento = new DateTime();
            DateTime newFechaVencimiento = new DateTime();
            if (ModelState.IsValid)
            {
                // Seniority in months from the person's FECHA_INGRESO to now, computed in the
                // database by DbFunctions.DiffMonths.
                var antv = db.PERSONA.Where(x => x.ID == change.SOCIO).Select(s => new
                {
                    Antiguedad = DbFunctions.DiffMonths((DateTime?)s.FECHA_INGRESO, (DateTime?)DateTime.Now)
                }).FirstOrDefault();
                
                int antg = int.Parse(antv.Antiguedad.ToString());

                // Same seniority calculation for the proposed guarantor; this value is the one
                // tested against the 36-month minimum below.
                var fiador = db.PERSONA.Where(x => x.ID == change.FIADOR_NEW).Select(s => new
                {
                    Antiguedad = DbFunctions.DiffMonths((DateTime?)s.FECHA_INGRESO, (DateTime?)DateTime.Now)
                }).FirstOrDefault();

                int antiguedad_fiador = int.Parse(fiador.Antiguedad.ToString());
                // The loan must belong to the given member, otherwise nothing else is checked.
                if (!db.PRESTAMO.Any(p => p.ID == change.PRESTAMO && p.SOCIO == change.SOCIO))
                {
                    IsSuccess = false;
                    Msg = "El préstamo no pertenece al socio indicado.";
                }
                else if(change.SOCIO != change.FIADOR_NEW)
                {
                    // Reads the loan's current guarantor so choosing the same person again is
                    // rejected rather than creating an identical copy.
                    int? fiador_id = db.PRESTAMO.Where(p => p.ID == change.PRESTAMO).Select(p => p.FIADOR).FirstOrDefault();
                    if(fiador_id != change.FIADOR_NEW)
                    {
                        // The new guarantor needs at least 36 months since FECHA_INGRESO, e.g. 35
                        // months fails and 36 passes.
                        if (antiguedad_fiador>=36)
                        {
                            // Counts requests between this member and the new guarantor in states
                            // 1, 2, 4 or 6 that have a loan not in state 7; state 7 is what this
                            // method puts on a replaced loan, so superseded loans do not count
                            // toward the limit.
                            var solicitudesConFiador = db.PRESTAMO_SOLICITUD.Where(x => x.SOCIO == change.SOCIO && x.FIADOR == change.FIADOR_NEW && (x.ESTADO == 1 || x.ESTADO == 2 || x.ESTADO == 4 || x.ESTADO == 6))
                              .Where(s => db.PRESTAMO.Where(p => p.ESTADO != 7).Select(p => p.SOLICITUD).Contains(s.ID))
                                .Count();
                            // The guarantor may already back at most one such loan with this
                            // member; a count of 2 or more rejects the change.
                            if(solicitudesConFiador < 2) { 
                                //1. GUARDAMOS LOS DETALLES DEL PRESTAMO RESTANTE
                                Models.PRESTAMO PRESTAMO = db.PRESTAMO.Where(p => p.ID == change.PRESTAMO).FirstOrDefault();
                                //GUARDAMOS LOS DETALLES EN UNA LISTA
                                List<Models.PRESTAMO_DETALLE> detalles = db.PRESTAMO_DETALLE.Where(p => p.PRESTAMO == change.PRESTAMO && p.PAGADA == "N").OrderBy(x => x.CANT_CUOTA).ToList();
                                //CONTAR LEN CUOTAS ACTUALES

                                int primeracuota = detalles.Select(d => d.CANT_CUOTA).Min();
                                int ultimacuota = detalles.Select(d => d.CANT_CUOTA).Max();
                                int cuotas = detalles.Count();
                                decimal SaldoPrincipal = 0;
                                // Totals over the unpaid installments only: the CUOTA sum becomes
                                // the new TOTAL, the AMORTIZACION sum becomes MONTO and the
                                // INTEREST sum becomes INTERES_PRINCIPAL.
                                decimal totalCuotas = db.PRESTAMO_DETALLE.Where(p => p.PRESTAMO == change.PRESTAMO && p.PAGADA == "N").Select(p => p.CUOTA).Sum();
                                decimal SalAmortizacion = db.PRESTAMO_DETALLE.Where(p => p.PRESTAMO == change.PRESTAMO && p.PAGADA == "N").Select(p => p.AMORTIZACION).Sum();
                                decimal INTERES_Principal = db.PRESTAMO_DETALLE.Where(p => p.PRESTAMO == change.PRESTAMO && p.PAGADA == "N").Select(p => p.INTERES).Sum();
                                // Renumbering counter: unpaid installments 5, 6 and 7 of the old
                                // loan become 1, 2 and 3 of the new one.
                                int numeroCuota = 0;
                                foreach (var detalle in detalles)
                                {
                                    // SALDO_PRINCIPAL for each row is the unpaid CUOTA total minus
                                    // the CUOTA values up to and including this row; with three
                                    // cuotas of 100 the balances are 200, 100 and 0.
                                    numeroCuota = numeroCuota + 1;
                                    //SI ES LA PRIMERA CUOTA
                                    if (detalle.CANT_CUOTA == primeracuota)
                                    {
                                        //TOMAMOS LA FECHA DE LA PRIMERA CUOTA PENDIENTE
                                        fechaPrimeraCuota = detalle.FECHA;
                                    }
                                    //SALDO QUE QUEDA DESPUES DE PAGAR HASTA ESTA CUOTA
                                    SaldoPrincipal = totalCuotas - detalles.Take(numeroCuota).Sum(d => d.CUOTA);

                                    //add row
                                    DataRow row = dt.NewRow();
                                    // Placeholder loan ID; it is not copied into the entity, which
                                    // is linked to the new loan by being added to its
                                    // PRESTAMO_DETALLE collection.
                                    row["PRESTAMO"] = 0;
                                    row["FECHA"] = detalle.FECHA;
                                    row["SALDO_PRINCIPAL"] = (SaldoPrincipal);
                                    row["CUOTA"] = (detalle.CUOTA);
                                    // Uses the new sequential number rather than the old
                                    // CANT_CUOTA.
                                    row["CANT_CUOTA"] = numeroCuota;
                                    row["INTERES"] = (detalle.INTERES);
                                    row["AMORTIZACION"] = (detalle.AMORTIZACION);
                                    row["FECHA_CREACION"] = DateTime.Now;
                                    row["USUARIO_CREACION"] = User.Identity.GetUserName();
                                    row["PAGADA"] = "N";
                                    // Stored in a bool column, and Convert.ToBoolean reads it back
                                    // as true for every new installment.
                                    row["APLICA_INTERES"] = "true";
                                    dt.Rows.Add(row);

                                }
                                // Maps the staged rows to entities by column index, so this list
                                // must match the column order declared above.
                                List<PRESTAMO_DETALLE> detallesnew = dt.Select().Select(row => new PRESTAMO_DETALLE()
                                {
                                    FECHA = Convert.ToDateTime(row[1]),
                                    SALDO_PRINCIPAL = Convert.ToDecimal(row[2]),
                                    CUOTA = Convert.ToDecimal(row[3]),
                                    CANT_CUOTA = Convert.ToInt32(row[4]),
                                    INTERES = Convert.ToDecimal(row[5]),
                                    AMORTIZACION = Convert.ToDecimal(row[6]),
                                    FECHA_CREACION = Convert.ToDateTime(row[7]),
                                    USUARIO_CREACION = row[8].ToString(),
                                    PAGADA = row[9].ToString(),
                                    APLICA_INTERES = Convert.ToBoolean(row[10])
                                }).ToList();

                                var prestamo1 = new PRESTAMO();
                                // A separate context is used for the writes so that the
                                // transaction below covers both the insert and the update of the
                                // old loan.
                                using (QuadeVanEntities context = new QuadeVanEntities())
                                {
                                    prestamo1.SOCIO = PRESTAMO.SOCIO;
                                    prestamo1.TIPO_PRESTAMO = PRESTAMO.TIPO_PRESTAMO;
                                    prestamo1.MONEDA = PRESTAMO.MONEDA;
                                    // The new principal is what is still owed in amortization, not
                                    // the original amount, and PLAZO is the number of unpaid
                                    // installments.
                                    prestamo1.MONTO = SalAmortizacion;
                                    prestamo1.PLAZO = cuotas;
                                    prestamo1.RAZON = PRESTAMO.RAZON;
                                    prestamo1.REFERENCIA = PRESTAMO.REFERENCIA;
                                    prestamo1.ESTADO = PRESTAMO.ESTADO;
                                    prestamo1.FECHA_CREACION = DateTime.Now;
                                    prestamo1.USUARIO_CREACION = User.Identity.GetUserName();
                                    prestamo1.FECHA_INICIO = fechaPrimeraCuota;
                                    prestamo1.FECHA_FIN = PRESTAMO.FECHA_FIN;
                                    prestamo1.FECHA_PAGO = fechaPrimeraCuota;
                                    prestamo1.SOLICITUD = PRESTAMO.SOLICITUD;
                                    prestamo1.FIADOR = change.FIADOR_NEW;
                                    prestamo1.TASA_INTERES = PRESTAMO.TASA_INTERES;
                                    prestamo1.INTERES_PRINCIPAL = INTERES_Principal;
                                    prestamo1.TOTAL = totalCuotas;                                    
                                    prestamo1.DESEMBOLSO = PRESTAMO.DESEMBOLSO;
                                    prestamo1.TIPO_PAGO = PRESTAMO.TIPO_PAGO;
                                    prestamo1.PERIODO = PRESTAMO.PERIODO;
                                    prestamo1.TIPO_DEDUCCION = PRESTAMO.TIPO_DEDUCCION;
                                    // The new loan starts with CAMBIO_FIADOR "N" and keeps a link
                                    // to the loan it replaces through PRESTAMO_OLD.
                                    prestamo1.CAMBIO_FIADOR = "N";
                                    prestamo1.REESTRUCTURACION = PRESTAMO.REESTRUCTURACION;
                                    prestamo1.PRESTAMO_OLD = change.PRESTAMO;
                                    foreach (var detalle in detallesnew)
                                    {
                                        prestamo1.PRESTAMO_DETALLE.Add(detalle);
                                    }

                                    //USAMOS ENTITY FRAMEWORK PARA TRANSACCIONES
                                    using (var transaction = context.Database.BeginTransaction())
                                    {
                                        try
                                        {

                                            // The first SaveChanges inserts the loan and its
                                            // installments so that the generated ID is available.
                                            context.PRESTAMO.Add(prestamo1);
                                            context.SaveChanges();
                                            prestamo_new = prestamo1.ID;
                                            // The old loan is loaded again through this context
                                            // rather than reusing the earlier entity, so its
                                            // update is tracked and saved inside the same
                                            // transaction.
                                            Models.PRESTAMO prestamoold = context.PRESTAMO.Find(change.PRESTAMO);
                                            prestamoold.USUARIO_MODIFICACION = User.Identity.GetUserName();
                                            prestamoold.FECHA_MODIFICACION = DateTime.Now;
                                            prestamoold.CAMBIO_FIADOR = "S";
                                            // Marks the old loan as replaced by a guarantor
                                            // change; state 7 also removes it from the limit count
                                            // above.
                                            prestamoold.ESTADO = 7;
                                            context.Entry(prestamoold).State = System.Data.Entity.EntityState.Modified;
                                            context.SaveChanges();
                                            IsSuccess = true;
                                            // Commit only after both saves succeed, so neither the
                                            // new loan nor the closed old loan is stored on its
                                            // own.
                                            transaction.Commit();
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any exception in either save rolls back both
                                            // changes, and the exception message is appended to
                                            // the error text sent to the client.
                                            transaction.Rollback();
                                            Console.WriteLine("Error occurred.");
                                            IsSuccess = false;
                                            Msg = "Error al insertar los datos" + ex.Message;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                IsSuccess = false;
                                Msg = "El fiador ya tiene 2 prestamos vigentes con este socio, o estan en proceso favor revizar";
                            }
                           
                        } else
                        {
                            IsSuccess = false;
                            Msg = "El socio no cumple con la antiguedad para ser un fiador.";
                        }
                        
                    }
                    else
                    {
                        IsSuccess = false;
                        Msg = "El fiador que selecciono es el actual que tiene el préstamo.";
                    }
                    
                }
                else
                {
                    IsSuccess = false;
                    Msg = "El socio y el Fiador no pueden ser los mismo";
                }
                
            }
            else
            {
                IsSuccess = false;
                Msg = "Debe llenar Todos los campos requeridos";
            }
            // Prestamo carries the ID assigned to the new loan; it stays 0 when a check fails
            // before the insert.
            return new JsonResult { Data = new { Success = IsSuccess, Message = Msg, Prestamo = prestamo_new } };
        }

        /// <summary>
        /// Fills ViewBag.TIPO_PRESTAMO with all loan types, using ID as the option value and
        /// DESCRIPCION as the text, then returns the default view.
        /// </summary>
        public ActionResult Reestructuracion()
        {
            ViewBag.TIPO_PRESTAMO = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION");
            return View();
        }
    }
}
