/*
 * Generates and applies a cooperative payroll-deduction sheet (a "planilla") for one payment type
 * and one period, and opens the matching reports. Generar builds one unapplied PLANILLA header
 * with one PLANILLA_DETALLE line per active member, using deduction stored procedures and the
 * day's exchange rate. Aplicar turns that unapplied planilla into cash receipts (CAJA) and marks
 * the savings, contribution, loan instalment and funeral aid rows as paid, then flags the header
 * as applied. Generar must therefore run before Aplicar for a period. Generar, Aplicar and each
 * report action resolve the "NUMERO/YEAR" text the user picked into a PERIODO ID. Inserts go
 * through short-lived contexts, while reads and paid-marking go through the shared db field;
 * Numerar numbers every receipt from CONSECUTIVOS.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Models;
using QuadeVan.Models.LogicaNegocio;
using static QuadeVan.Utilidades.stm3w_Enums;
using QuadeVan.Reports.Planilla;
using QuadeVan.Models.ViewModels;
using Microsoft.AspNet.Identity;

namespace QuadeVan.Controllers
{
    /// <summary>
    /// The Roles value puts every action of this controller behind the Administrador role through
    /// this attribute, including the JSON endpoints and the report views.
    /// </summary>
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public class PlanillaController : Controller
    {
        /// <summary>
        /// This is the controller's own context, disposed in Dispose. Generar and Aplicar also open
        /// short-lived QuadeVanEntities instances for their writes, so some changes are saved
        /// through a different context than the one that reads.
        /// </summary>
        private QuadeVanEntities db = new QuadeVanEntities();

        #region Procesos
        /// <summary>
        /// Shows the generate/apply screen. The select list uses TIPO_PAGO.ID as the value, and the
        /// view posts that ID back as planilla.pago to Generar and Aplicar.
        /// </summary>
        public ActionResult Planilla()
        {
            // The ViewBag key is "pago" so that the dropdown binds to the pago property of
            // PlanillaViewModel on post.
            ViewBag.pago = new SelectList(db.TIPO_PAGO, "ID", "DESCRIPCION");
            return View();
        }

        /// <summary>
        /// Builds the planilla for the chosen period and answers with JSON { status, message }.
        /// When ModelState is invalid, none of the checks run, so the response is status false with
        /// an empty message.
        /// </summary>
        [HttpPost]
        public ActionResult Generar(PlanillaViewModel planilla)
        {
            // ok and mensaje stay at false and empty unless a branch below sets them, so any path
            // that sets neither reports a silent failure.
            bool ok = false;
            string mensaje = string.Empty;

            // The DataTable is an in-memory staging area. Rows are typed here first, then
            // converted column by column into PLANILLA_DETALLE entities before saving. The column
            // names must match the string keys used in row[...] and in the conversion below.
            DataTable Result = new DataTable();
            // PERIODO is typed int although the period ID is a string elsewhere. Assigning the ID
            // to this column makes the DataTable convert it, so the ID must parse as an integer or
            // the assignment throws.
            DataColumn PERIODO = Result.Columns.Add("PERIODO", typeof(int));
            DataColumn LINEA = Result.Columns.Add("LINEA", typeof(int));
            DataColumn SOCIO = Result.Columns.Add("SOCIO", typeof(int));
            DataColumn CUOTA_AHORRO = Result.Columns.Add("CUOTA_AHORRO", typeof(decimal));
            DataColumn APORTACION = Result.Columns.Add("APORTACION", typeof(decimal));
            DataColumn NoChk = Result.Columns.Add("NoChk", typeof(int));
            DataColumn PRINCIPAL_REGULAR = Result.Columns.Add("PRINCIPAL_REGULAR", typeof(decimal));
            DataColumn INTERES_REGULAR = Result.Columns.Add("INTERES_REGULAR", typeof(decimal));
            DataColumn TOTAL_REGULAR = Result.Columns.Add("TOTAL_REGULAR", typeof(decimal));
            DataColumn PRINCIPAL_CAJA = Result.Columns.Add("PRINCIPAL_CAJA", typeof(decimal));
            DataColumn INTERES_CAJA = Result.Columns.Add("INTERES_CAJA", typeof(decimal));
            DataColumn TOTAL_CAJA = Result.Columns.Add("TOTAL_CAJA", typeof(decimal));
            DataColumn PRINCIPAL_ESCOLAR = Result.Columns.Add("PRINCIPAL_ESCOLAR", typeof(decimal));
            DataColumn INTERES_ESCOLAR = Result.Columns.Add("INTERES_ESCOLAR", typeof(decimal));
            DataColumn TOTAL_ESCOLAR = Result.Columns.Add("TOTAL_ESCOLAR", typeof(decimal));
            DataColumn AYUDA_FUNERAL = Result.Columns.Add("AYUDA_FUNERAL", typeof(decimal));
            DataColumn AYUDA_VOLUNTARIA = Result.Columns.Add("AYUDA_VOLUNTARIA", typeof(decimal));
            // MONEDA is always filled with 1 for every line.
            DataColumn MONEDA = Result.Columns.Add("MONEDA", typeof(int));
            DataColumn TIPO_CAMBIO = Result.Columns.Add("TIPO_CAMBIO", typeof(decimal));

            // All validation and saving happen inside this block; the JSON result at the end is
            // built whatever happens here.
            if (ModelState.IsValid)
            {
                // The NUMERO + "/" + YEAR text is produced by the query, but the match against
                // planilla.periodo runs in memory after ToList. For example, NUMERO 3 with YEAR 7
                // gives "3/7", which must equal the posted text exactly. No match gives null,
                // which leads to "El periodo no existe".
                string PeriodoInicio = db.PERIODO.Where(p => p.TIPO_PAGO == planilla.pago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == planilla.periodo).Select(p => p.ID).FirstOrDefault();
                if (!string.IsNullOrEmpty(PeriodoInicio))
                {
                    // The period is read again to get its state. "C" is the closed state, and
                    // Generar refuses to touch a closed period.
                    string estado = db.PERIODO.Where(p => p.ID == PeriodoInicio && p.TIPO_PAGO == planilla.pago).Select(p => p.ESTADO).FirstOrDefault<string>();

                    if (estado == "C")
                    {
                        ok = false;
                        mensaje = "El periodo se encuentra cerrado";
                    }
                    else
                    {
                        // A planilla already applied ("S") for this period and payment type blocks
                        // regeneration entirely, because its deductions have already been posted
                        // to cash.
                        int ExistPlanillaAplicada = db.PLANILLA.Where(c => c.PERIODO == PeriodoInicio && c.APLICADO == "S" && c.TIPO_PAGO == planilla.pago).Count();

                        if (ExistPlanillaAplicada == 0)
                        {
                            // An unapplied ("N") planilla for the same period is replaced rather
                            // than rejected. Its rows are deleted by spBorrar_Planilla before a
                            // new one is built, so Generar can be rerun until Aplicar is called.
                            List<PLANILLA> ExistPlanilla = db.PLANILLA.Where(c => c.PERIODO == PeriodoInicio && c.APLICADO == "N" && c.TIPO_PAGO == planilla.pago).ToList();
                            if (ExistPlanilla.Count > 0)
                            {
                                // The delete runs through a separate context. Entities that db
                                // already loaded into ExistPlanilla stay in db's cache, but the
                                // later queries hit the database again and so no longer see the
                                // deleted rows.
                                using (QuadeVanEntities entity = new QuadeVanEntities())
                                {
                                    entity.spBorrar_Planilla(PeriodoInicio, planilla.pago);
                                }
                            }
                            // Unapplied planillas of other periods for the same payment type block
                            // generation. Periods must therefore be applied in turn before a new
                            // one is generated.
                            List<PLANILLA> ExistPlanillaAnterioresNoAplicadas = db.PLANILLA.Where(c => c.PERIODO != PeriodoInicio && c.APLICADO == "N" && c.TIPO_PAGO == planilla.pago).ToList();
                            if (ExistPlanillaAnterioresNoAplicadas.Count > 0)
                            {
                                ok = false;
                                mensaje = "Existe una planilla anterior que no ha aplicado";
                            }
                            else
                            {
                                // The current period is queried again after the possible delete.
                                // Only an empty result continues; otherwise ok stays false with no
                                // message.
                                List<PLANILLA> ExistPlanillaGenerada = db.PLANILLA.Where(c => c.PERIODO == PeriodoInicio && c.APLICADO == "N" && c.TIPO_PAGO == planilla.pago).ToList();
                                if (ExistPlanillaGenerada.Count == 0)
                                {
                                    //SOCIOS
                                    List<PERSONA> datos = db.PERSONA.Where(s => s.TIPO_PAGO == planilla.pago && s.FECHA_BAJA == null).ToList();
                                    //PERIODO
                                    DateTime fecha_pago = db.PERIODO.Where(f => f.ID == PeriodoInicio && f.TIPO_PAGO == planilla.pago).Select(f => f.FECHA_HASTA).FirstOrDefault();
                                    //TIPO CAMBIO
                                    decimal tipocambio = db.TIPO_CAMBIO.Where(t => t.FECHA.Year == fecha_pago.Year && t.FECHA.Month == fecha_pago.Month && t.FECHA.Day == fecha_pago.Day).Select(t => t.VENTA).FirstOrDefault();
                                    // fecha_pago is the period's FECHA_HASTA, and the rate is the
                                    // VENTA of the TIPO_CAMBIO row on that calendar day, compared
                                    // by year, month and day so that the time part is ignored.
                                    // With no row the rate is 0 and becomes 1, so amounts pass
                                    // through unconverted instead of throwing
                                    // DivideByZeroException.
                                    if (tipocambio == 0.0M)
                                        tipocambio = 1.0M;

                                    int linea = 0;
                                    // The member list holds only members of the chosen payment
                                    // type whose FECHA_BAJA is null, so members who have left get
                                    // no line.
                                    foreach (PERSONA per in datos)
                                    {
                                        // For each member, five deduction procedures are called
                                        // and their results are narrowed to this member. The
                                        // contribution and aid procedures take the period ID,
                                        // while the three loan procedures take the payment type
                                        // and are filtered on PERIODOS matching the period ID.
                                        linea += 1;

                                        //APORTACIONES///////////////////////////////////////////////////////////
                                        decimal DataAportacion = db.spObtener_Deducciones_Aportacion(PeriodoInicio).Where(a => a.SOCIO == per.ID).Select(a => a.MONTO).FirstOrDefault();
                                        //PRESTAMOS///////////////////////////////////////////////////////////
                                        var DataPtaRegular = db.spObtener_Deducciones_PtaRegular((int)planilla.pago).Where(a => a.SOCIO == per.ID && a.PERIODOS == PeriodoInicio.ToString()).Select(a => new { a.CUOTA, a.AMORTIZACION, a.INTERES }).FirstOrDefault();
                                        // A member with no school-loan row for the period gets
                                        // null here, and the row assignments below turn that into
                                        // 0 for principal, interest and total.
                                        var DataPtaEscolar = db.spObtener_Deducciones_PtaEscolar((int)planilla.pago).Where(a => a.SOCIO == per.ID && a.PERIODOS == PeriodoInicio.ToString()).Select(a => new { a.CUOTA, a.AMORTIZACION, a.INTERES }).FirstOrDefault();
                                        var DataPtaCaja = db.spObtener_Deducciones_PtaCaja((int)planilla.pago).Where(a => a.SOCIO == per.ID && a.PERIODOS == PeriodoInicio.ToString()).Select(a => new { a.CUOTA, a.AMORTIZACION, a.INTERES }).FirstOrDefault();
                                        //AYUDAS///////////////////////////////////////////////////////////
                                        decimal? DataFunerario = db.spObtener_Deducciones_Funeral(PeriodoInicio).Where(a => a.SOCIO == per.ID).Select(a => a.MONTO).FirstOrDefault();
                                        // FirstOrDefault on a nullable amount gives null both when
                                        // no row exists and when the amount itself is null; both
                                        // cases end as 0 in the row.
                                        decimal? DataVoluntario = db.spObtener_Deducciones_Voluntaria(PeriodoInicio).Where(a => a.SOCIO == per.ID).Select(a => a.MONTO).FirstOrDefault();

                                        // Amounts from the loan procedures are copied as returned.
                                        // Contribution and aid amounts are divided by the exchange
                                        // rate. Member data (ID, CUOTA_AHORRO) comes straight from
                                        // PERSONA.
                                        DataRow row = Result.NewRow();
                                        row["PERIODO"] = PeriodoInicio;
                                        row["LINEA"] = linea;
                                        row["SOCIO"] = per.ID;
                                        row["CUOTA_AHORRO"] = per.CUOTA_AHORRO;
                                        // Contribution divided by the rate and rounded to two
                                        // decimals: 3,650.00 at a rate of 36.50 gives 100.00. With
                                        // the fallback rate of 1, the amount stays 3,650.00.
                                        row["APORTACION"] = Math.Round((DataAportacion / tipocambio), 2);
                                        // NoChk is always stored as 0 for generated lines.
                                        row["NoChk"] = 0;
                                        // Each loan contributes three columns: AMORTIZACION as
                                        // principal, INTERES as interest and CUOTA as the total. A
                                        // missing loan row writes 0 to all three.
                                        row["PRINCIPAL_REGULAR"] = DataPtaRegular != null ? DataPtaRegular.AMORTIZACION : 0;
                                        row["INTERES_REGULAR"] = DataPtaRegular != null ? DataPtaRegular.INTERES : 0;
                                        row["TOTAL_REGULAR"] = DataPtaRegular != null ? DataPtaRegular.CUOTA : 0;
                                        row["PRINCIPAL_CAJA"] = DataPtaCaja != null ? DataPtaCaja.AMORTIZACION : 0;
                                        row["INTERES_CAJA"] = DataPtaCaja != null ? DataPtaCaja.INTERES : 0;
                                        row["TOTAL_CAJA"] = DataPtaCaja != null ? DataPtaCaja.CUOTA : 0;
                                        row["PRINCIPAL_ESCOLAR"] = DataPtaEscolar != null ? DataPtaEscolar.AMORTIZACION : 0;
                                        row["INTERES_ESCOLAR"] = DataPtaEscolar != null ? DataPtaEscolar.INTERES : 0;
                                        row["TOTAL_ESCOLAR"] = DataPtaEscolar != null ? DataPtaEscolar.CUOTA : 0;
                                        // Funeral and voluntary aid are divided by the rate
                                        // without rounding, unlike APORTACION. For example, 100 at
                                        // 3 gives 33.333… and is stored at whatever precision the
                                        // column keeps.
                                        row["AYUDA_FUNERAL"] = DataFunerario.HasValue ? DataFunerario / tipocambio : 0;
                                        row["AYUDA_VOLUNTARIA"] = DataVoluntario.HasValue ? DataVoluntario / tipocambio : 0;
                                        row["MONEDA"] = 1;
                                        // The rate stored on each line is the one used for the
                                        // divisions above, so a line's original amounts can be
                                        // traced back as amount × TIPO_CAMBIO.
                                        row["TIPO_CAMBIO"] = tipocambio;

                                        Result.Rows.Add(row);
                                    }

                                    // Zero rows means no active member of this payment type was
                                    // found. Nothing is saved and the period text is returned in
                                    // the message.
                                    if (Result.Rows.Count > 0)
                                    {
                                        // Converts each staged row into an entity. PERIODO goes
                                        // back from int to its string form, and TIPO_PAGO is taken
                                        // from the request rather than from the table.
                                        var detalles = Result.Rows.Cast<DataRow>().Select(row => new PLANILLA_DETALLE
                                        {
                                            PERIODO = row["PERIODO"].ToString(),
                                            LINEA = Convert.ToInt32(row["LINEA"]),
                                            TIPO_PAGO = planilla.pago,
                                            SOCIO = Convert.ToInt32(row["SOCIO"]),
                                            CUOTA_AHORRO = Convert.ToDecimal(row["CUOTA_AHORRO"]),
                                            APORTACION = Convert.ToDecimal(row["APORTACION"]),
                                            NoChk = Convert.ToInt32(row["NoChk"]),
                                            PRINCIPAL_REGULAR = Convert.ToDecimal(row["PRINCIPAL_REGULAR"]),
                                            INTERES_REGULAR = Convert.ToDecimal(row["INTERES_REGULAR"]),
                                            TOTAL_REGULAR = Convert.ToDecimal(row["TOTAL_REGULAR"]),
                                            PRINCIPAL_CAJA = Convert.ToDecimal(row["PRINCIPAL_CAJA"]),
                                            INTERES_CAJA = Convert.ToDecimal(row["INTERES_CAJA"]),
                                            TOTAL_CAJA = Convert.ToDecimal(row["TOTAL_CAJA"]),
                                            PRINCIPAL_ESCOLAR = Convert.ToDecimal(row["PRINCIPAL_ESCOLAR"]),
                                            INTERES_ESCOLAR = Convert.ToDecimal(row["INTERES_ESCOLAR"]),
                                            TOTAL_ESCOLAR = Convert.ToDecimal(row["TOTAL_ESCOLAR"]),
                                            AYUDA_FUNERAL = Convert.ToDecimal(row["AYUDA_FUNERAL"]),
                                            AYUDA_VOLUNTARIA = Convert.ToDecimal(row["AYUDA_VOLUNTARIA"]),
                                            MONEDA = Convert.ToInt32(row["MONEDA"]),
                                            TIPO_CAMBIO = Convert.ToDecimal(row["TIPO_CAMBIO"])
                                        }).ToList();

                                        //GUARDAR Planilla
                                        using (QuadeVanEntities entity = new QuadeVanEntities())
                                        {
                                            // The header starts unapplied ("N"), which is the
                                            // state Aplicar looks for. The creator is the
                                            // signed-in user name from ASP.NET Identity.
                                            PLANILLA encabezado = new PLANILLA()
                                            {
                                                PERIODO = PeriodoInicio,
                                                TIPO_PAGO = planilla.pago,
                                                APLICADO = "N",
                                                FECHA_CREACION = DateTime.Now,
                                                USUARIO_CREACION = User.Identity.GetUserName()
                                            };
                                            // Details are attached through the header's navigation
                                            // collection, so a single SaveChanges inserts the
                                            // header and all lines together and fills in the
                                            // relation for each line.
                                            foreach (PLANILLA_DETALLE detalle in detalles)
                                            {
                                                encabezado.PLANILLA_DETALLE.Add(detalle);
                                            }
                                            entity.PLANILLA.Add(encabezado);
                                            // This is the only write of the new planilla. If it
                                            // throws, the earlier spBorrar_Planilla delete has
                                            // already run and is not undone.
                                            entity.SaveChanges();

                                            // Success is reported only after SaveChanges returns.
                                            // The message stays empty on success.
                                            ok = true;
                                        }
                                    }
                                    else
                                    {
                                        ok = false;
                                        mensaje = "No hay datos que procesar para este periodo: " + planilla.periodo;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Reached when an applied planilla exists for this period and payment
                            // type.
                            ok = false;
                            mensaje = "La planilla  ya fue generada y aplicada para este periodo: " + planilla.periodo;
                        }
                    }
                }
                else
                {
                    // Reached when the "NUMERO/YEAR" text matched no period of the chosen payment
                    // type.
                    ok = false;
                    mensaje = "El periodo no existe";
                }
            }
            // The anonymous object is serialised as { status, message }. The client tells success
            // from failure by status alone.
            return new JsonResult { Data = new { status = ok, message = mensaje } };
        }

        /// <summary>
        /// Posts a generated planilla to cash and to each deduction's source rows. Rows from
        /// spAplicacionPlanilla are handled by TIPO in a fixed order: AHORRO, APORTACION, RAPIDA,
        /// REGULAR, ESCOLAR, FUNERAL. Each row is saved on its own, so a failure partway leaves
        /// earlier rows posted while the header stays unapplied.
        /// </summary>
        [HttpPost]
        public ActionResult Aplicar(PlanillaViewModel planilla)
        {
            bool ok = false;
            string mensaje = string.Empty;

            // Same "NUMERO/YEAR" to period ID matching as in Generar. This action has no
            // ModelState check and no closed-period check, so an unknown period gives a null ID,
            // finds no planilla and returns "No ha generado esta Planilla".
            string PeriodoInicio = db.PERIODO.Where(p => p.TIPO_PAGO == planilla.pago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == planilla.periodo).Select(p => p.ID).FirstOrDefault();

            // FECHA_HASTA of the period becomes the transaction, creation and payment date of
            // every receipt and source row below, except where the regular loan branch uses the
            // current time.
            DateTime fecha_pago = db.PERIODO.Where(p => p.ID == PeriodoInicio && p.TIPO_PAGO == planilla.pago).Select(p => p.FECHA_HASTA).FirstOrDefault();

            // Only an unapplied planilla ("N") can be applied, so a second call after success
            // falls to the else branch.
            List<PLANILLA> ExistPlanilla = db.PLANILLA.Where(c => c.PERIODO == PeriodoInicio && c.APLICADO == "N" && c.TIPO_PAGO == planilla.pago).ToList();
            if (ExistPlanilla.Count > 0)
            {
                // The rate for application is fetched again for fecha_pago through SolicitudLogic
                // instead of reusing the TIPO_CAMBIO stored on the detail lines. The procedure and
                // every receipt use this new value.
                decimal NewTipoCambio = SolicitudLogic.GetTipoCambio(fecha_pago);

                // The procedure returns one row per deduction to apply. TIPO selects the branch,
                // SOCIO the member and CUOTA the amount; LINEA and APLICACION identify the source
                // record, and their meaning depends on TIPO.
                List<spAplicacionPlanilla_Result> Detalle = db.spAplicacionPlanilla(PeriodoInicio, NewTipoCambio, planilla.pago).ToList();

                // An empty result leaves ok false with an empty message, and the header is not
                // marked applied.
                if (Detalle.Count > 0)
                {
                    // Savings rows produce a deposit receipt and a savings movement but no
                    // CAJA_DETALLE.
                    List<spAplicacionPlanilla_Result> Data_Ahorro = Detalle.Where(a => a.TIPO == "AHORRO").ToList();
                    if (Data_Ahorro.Count > 0)
                    {
                        foreach (var det in Data_Ahorro)
                        {
                            // The member's savings account ID is read through db. FirstOrDefault
                            // gives 0 when the member has none.
                            int ID_AHORRO = db.AHORRO.Where(a => a.SOCIO == det.SOCIO).Select(a => a.ID).FirstOrDefault();
                            // A new context is used for each row, so the receipt and savings
                            // movement of one member are committed independently of every other
                            // member.
                            using (QuadeVanEntities entity = new QuadeVanEntities())
                            {
                                // The fund comes from the configured cash transaction. If that
                                // configuration row is missing, transaccion_caja is null and reading
                                // transaccion_caja.FONDO throws.
                                TRANSACCION_CAJA transaccion_caja = db.TRANSACCION_CAJA.Where(f => f.ID_TRANSACCION_CAJA == (int)EnumTransaccionCaja.DEPOSITO_AHORRO).FirstOrDefault();

                                // Savings deposits record CUOTA in the DOLAR column and leave
                                // CORDOBA at 0. The loan branches do the same, while contribution
                                // and funeral receipts use CORDOBA.
                                CAJA caja = new CAJA
                                {
                                    TRANSACCION = (int)EnumTransaccionCaja.DEPOSITO_AHORRO,
                                    FONDO = transaccion_caja.FONDO,
                                    TIPO_CAMBIO = NewTipoCambio,
                                    SOCIO = det.SOCIO,
                                    CORDOBA = 0.0M,
                                    DOLAR = Convert.ToDecimal(det.CUOTA),
                                    CONCEPTO = "Aplicación por planilla: " + planilla.periodo,
                                    ANULADA = "N",
                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                    FECHA_CREACION = fecha_pago,
                                    FECHA_TRANSACCION = fecha_pago,
                                    TIPO = "D"
                                };

                                // The receipt must be saved first: the savings detail references
                                // caja.ID as ROC.
                                Numerar(caja);
                                entity.CAJA.Add(caja);
                                // After this save the receipt exists even if the movement or
                                // balance update below fails.
                                entity.SaveChanges();

                                // TRANSACCION "E" and PLANILLA "0" mark this movement as a payroll
                                // deposit. ROC, CONSECUTIVO and TRANSACCION_CAJA copy the receipt
                                // values assigned by Numerar, linking the movement to the receipt.
                                AHORRO_DETALLE detalle = new AHORRO_DETALLE
                                {
                                    AHORRO = ID_AHORRO,
                                    TRANSACCION = "E",
                                    MONTO = Convert.ToDecimal(det.CUOTA),
                                    MONEDA = 1,
                                    FECHA_TRANSACCION = fecha_pago,
                                    EXTRAORDINARIO = false,
                                    USUARIO_TRANSACCION = User.Identity.GetUserName(),
                                    ROC = caja.ID,
                                    CONSECUTIVO = caja.CONSECUTIVO,
                                    TRANSACCION_CAJA = caja.TRANSACCION,
                                    PERIODO = PeriodoInicio.ToString(),
                                    CONCEPTO = "Depósito de Ahorro, a través de aplicación de planilla ",
                                    PLANILLA = "0",
                                    TIPO_PAGO_PLANILLA = planilla.pago
                                };

                                entity.AHORRO_DETALLE.Add(detalle);
                                // The balance is raised in the same context as the new movement,
                                // so both are committed by the next SaveChanges together: a
                                // balance of 500 with a CUOTA of 25 becomes 525.
                                entity.AHORRO.Find(ID_AHORRO).SALDO_ACTUAL += Convert.ToDecimal(det.CUOTA);
                                entity.SaveChanges();

                            }
                        }
                    }


                    // Contribution rows create a receipt with a detail line and then mark the
                    // APORTACION_DETALLE row given by det.LINEA as paid.
                    List<spAplicacionPlanilla_Result> Data_Aportacion = Detalle.Where(a => a.TIPO == "APORTACION").ToList();

                    if (Data_Aportacion.Count > 0)
                    {
                        foreach (var det in Data_Aportacion)
                        {
                            //Debitar el pago en cuenta de aporte
                            using (QuadeVanEntities entity = new QuadeVanEntities())
                            {
                                // The fund is read from the configured cash transaction for
                                // contributions. As in the savings branch, a missing row makes the
                                // FONDO read throw.
                                TRANSACCION_CAJA transaccion_caja = db.TRANSACCION_CAJA.Where(f => f.ID_TRANSACCION_CAJA == (int)EnumTransaccionCaja.APORTACION).FirstOrDefault();

                                CAJA caja = new CAJA
                                {
                                    TRANSACCION = (int)EnumTransaccionCaja.APORTACION,
                                    FONDO = transaccion_caja.FONDO,
                                    TIPO_CAMBIO = NewTipoCambio,
                                    SOCIO = det.SOCIO,
                                    CORDOBA = Convert.ToDecimal(det.CUOTA),
                                    DOLAR = 0.0M,
                                    CONCEPTO = "Aplicación por planilla: " + planilla.periodo,
                                    ANULADA = "N",
                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                    FECHA_CREACION = fecha_pago,
                                    FECHA_TRANSACCION = fecha_pago,
                                    TIPO = "D"
                                };

                                // CUOTA holds the instalment count (CANT_CUOTA) and CANTIDAD holds
                                // the amount. In this branch APLICACION is stored as the
                                // contribution reference.
                                CAJA_DETALLE caja_detalle = new CAJA_DETALLE
                                {
                                    CUOTA = det.CANT_CUOTA,
                                    CANTIDAD = det.CUOTA,
                                    INTERES = det.INTERES,
                                    SALDO_ACTUAL = det.SALDO_PRINCIPAL,
                                    APORTACION = det.APLICACION,
                                    ANIO = det.ANIO,
                                    PERIODO = PeriodoInicio
                                };

                                // Numerar must run before the detail is filled because caja.ID
                                // comes from the sequence, not from the database on insert. The
                                // detail can therefore reference the receipt before either is
                                // saved, and both go in one SaveChanges.
                                Numerar(caja);
                                caja_detalle.ID_CAJA = caja.ID;
                                caja_detalle.CONSECUTIVO = caja.CONSECUTIVO;
                                caja_detalle.TRANSACCION_CAJA = caja.TRANSACCION;
                                entity.CAJA.Add(caja);
                                entity.CAJA_DETALLE.Add(caja_detalle);
                                entity.SaveChanges();

                                // The paid flag is written through the controller's db context,
                                // not through entity, so it is committed in a separate SaveChanges
                                // after the receipt. A failure here leaves the receipt saved
                                // without the contribution marked paid.
                                APORTACION_DETALLE entity2 = db.APORTACION_DETALLE.Find(det.LINEA);
                                entity2.PAGADO = "S";
                                entity2.FECHA_PAGO = fecha_pago;
                                entity2.USUARIO_PAGO = User.Identity.GetUserName();
                                entity2.PERIODO = PeriodoInicio;
                                entity2.ROC = caja.ID;
                                entity2.TIPO_PAGO_PLANILLA = planilla.pago;
                                // Setting the state to Modified makes EF update all of the row's
                                // columns rather than only the properties changed above.
                                db.Entry(entity2).State = System.Data.Entity.EntityState.Modified;
                                db.SaveChanges();
                            }
                        }
                    }


                    // Quick ("RAPIDA") loan rows use the PTA_CAJA cash transaction. det.LINEA
                    // identifies the PRESTAMO_DETALLE instalment, and APLICACION goes into
                    // CAJA_DETALLE.PRESTAMO.
                    List<spAplicacionPlanilla_Result> Data_PrestamoRapido = Detalle.Where(a => a.TIPO == "RAPIDA").ToList();

                    if (Data_PrestamoRapido.Count > 0)
                    {
                        foreach (var det in Data_PrestamoRapido)
                        {
                            //Debitar el pago en cuenta de 6
                            using (QuadeVanEntities entity = new QuadeVanEntities())
                            {
                                // The same PTA_CAJA transaction configuration is used for the
                                // quick, regular and school loan branches.
                                TRANSACCION_CAJA transaccion_caja = db.TRANSACCION_CAJA.Where(f => f.ID_TRANSACCION_CAJA == (int)EnumTransaccionCaja.PTA_CAJA).FirstOrDefault();

                                // Loan instalments are booked in the DOLAR column at the newly
                                // fetched rate.
                                CAJA caja = new CAJA
                                {
                                    TRANSACCION = (int)EnumTransaccionCaja.PTA_CAJA,
                                    FONDO = transaccion_caja.FONDO,
                                    TIPO_CAMBIO = NewTipoCambio,
                                    SOCIO = det.SOCIO,
                                    CORDOBA = 0.0M,
                                    DOLAR = Convert.ToDecimal(det.CUOTA),
                                    CONCEPTO = "Aplicación por planilla: " + planilla.periodo,
                                    ANULADA = "N",
                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                    FECHA_CREACION = fecha_pago,
                                    FECHA_TRANSACCION = fecha_pago,
                                    TIPO = "D"
                                };

                                // Same detail layout as the contribution branch, except that
                                // APLICACION goes into PRESTAMO instead of APORTACION, and ANIO is
                                // not set.
                                CAJA_DETALLE caja_detalle = new CAJA_DETALLE
                                {
                                    CUOTA = det.CANT_CUOTA,
                                    CANTIDAD = det.CUOTA,
                                    INTERES = det.INTERES,
                                    SALDO_ACTUAL = det.SALDO_PRINCIPAL,
                                    PRESTAMO = det.APLICACION,                                   
                                    PERIODO = PeriodoInicio
                                };

                                // The receipt is numbered before the detail copies its ID,
                                // consecutive and transaction, as in the contribution branch.
                                Numerar(caja);
                                caja_detalle.ID_CAJA = caja.ID;
                                caja_detalle.CONSECUTIVO = caja.CONSECUTIVO;
                                caja_detalle.TRANSACCION_CAJA = caja.TRANSACCION;
                                entity.CAJA.Add(caja);
                                entity.CAJA_DETALLE.Add(caja_detalle);
                                entity.SaveChanges();

                                // The instalment is marked paid with the receipt's ROC,
                                // CONSECUTIVO and TRANSACCION_CAJA, so it can be traced to the
                                // receipt that paid it.
                                PRESTAMO_DETALLE entity2 = db.PRESTAMO_DETALLE.Find(det.LINEA);
                                entity2.PAGADA = "S";
                                entity2.ROC = caja.ID;
                                entity2.CONSECUTIVO = caja.CONSECUTIVO;
                                entity2.TRANSACCION_CAJA = caja.TRANSACCION;
                                entity2.FECHA_PAGO = fecha_pago;
                                entity2.USUARIO_PAGO = User.Identity.GetUserName();
                                entity2.PLANILLA = "0";  //Se estan aplicando x planilla
                                entity2.TIPO_PAGO_PLANILLA = planilla.pago;
                                entity2.PERIODO = PeriodoInicio;
                                // Saved through db after the receipt's own SaveChanges, so the
                                // receipt and the paid flag are committed separately.
                                db.Entry(entity2).State = System.Data.Entity.EntityState.Modified;
                                db.SaveChanges();
                            }
                        }
                    }


                    // Regular loan rows follow the quick-loan branch step for step, with the same
                    // PTA_CAJA transaction and receipt layout.
                    List<spAplicacionPlanilla_Result> Data_PrestamoRegular = Detalle.Where(a => a.TIPO == "REGULAR").ToList();

                    if (Data_PrestamoRegular.Count > 0)
                    {
                        foreach (var det in Data_PrestamoRegular)
                        {
                            //Debitar el pago en cuenta de 6
                            using (QuadeVanEntities entity = new QuadeVanEntities())
                            {
                                // Reads the PTA_CAJA fund for each row, although the configuration
                                // row does not change during the loop.
                                TRANSACCION_CAJA transaccion_caja = db.TRANSACCION_CAJA.Where(f => f.ID_TRANSACCION_CAJA == (int)EnumTransaccionCaja.PTA_CAJA).FirstOrDefault();

                                CAJA caja = new CAJA
                                {
                                    TRANSACCION = (int)EnumTransaccionCaja.PTA_CAJA,
                                    FONDO = transaccion_caja.FONDO,
                                    TIPO_CAMBIO = NewTipoCambio,
                                    SOCIO = det.SOCIO,
                                    CORDOBA = 0.0M,
                                    DOLAR = Convert.ToDecimal(det.CUOTA),
                                    CONCEPTO = "Aplicación por planilla: " + planilla.periodo,
                                    ANULADA = "N",
                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                    FECHA_CREACION = fecha_pago,
                                    FECHA_TRANSACCION = fecha_pago,
                                    TIPO = "D"
                                };

                                // Regular loan detail: instalment count, amount, interest,
                                // principal balance after payment and the loan reference.
                                CAJA_DETALLE caja_detalle = new CAJA_DETALLE
                                {
                                    CUOTA = det.CANT_CUOTA,
                                    CANTIDAD = det.CUOTA,
                                    INTERES = det.INTERES,
                                    SALDO_ACTUAL = det.SALDO_PRINCIPAL,
                                    PRESTAMO = det.APLICACION,                                   
                                    PERIODO = PeriodoInicio
                                };

                                // Numbering, linking and saving follow the same order as in the
                                // other receipt branches.
                                Numerar(caja);
                                caja_detalle.ID_CAJA = caja.ID;
                                caja_detalle.CONSECUTIVO = caja.CONSECUTIVO;
                                caja_detalle.TRANSACCION_CAJA = caja.TRANSACCION;
                                entity.CAJA.Add(caja);
                                entity.CAJA_DETALLE.Add(caja_detalle);
                                entity.SaveChanges();

                                // Unlike the other branches, FECHA_PAGO here is the moment of
                                // application (DateTime.Now) rather than the period's FECHA_HASTA.
                                PRESTAMO_DETALLE entity2 = db.PRESTAMO_DETALLE.Find(det.LINEA);
                                entity2.PAGADA = "S";
                                entity2.ROC = caja.ID;
                                entity2.CONSECUTIVO = caja.CONSECUTIVO;
                                entity2.TRANSACCION_CAJA = caja.TRANSACCION;
                                entity2.FECHA_PAGO = DateTime.Now;
                                entity2.USUARIO_PAGO = User.Identity.GetUserName();
                                entity2.PLANILLA = "0";
                                entity2.TIPO_PAGO_PLANILLA = planilla.pago;
                                entity2.PERIODO = PeriodoInicio;
                                db.Entry(entity2).State = System.Data.Entity.EntityState.Modified;
                                db.SaveChanges();

                            }
                        }
                    }

                    // School loan rows also use PTA_CAJA. This branch leaves the instalment's
                    // PLANILLA field as it was, while the quick and regular branches set it to
                    // "0".
                    List<spAplicacionPlanilla_Result> Data_PrestamoEscolar = Detalle.Where(a => a.TIPO == "ESCOLAR").ToList();

                    if (Data_PrestamoEscolar.Count > 0)
                    {
                        foreach (var det in Data_PrestamoEscolar)
                        {
                            //Debitar el pago en cuenta de 6
                            using (QuadeVanEntities entity = new QuadeVanEntities())
                            {
                                // The fund lookup has the same null behaviour as the savings
                                // branch.
                                TRANSACCION_CAJA transaccion_caja = db.TRANSACCION_CAJA.Where(f => f.ID_TRANSACCION_CAJA == (int)EnumTransaccionCaja.PTA_CAJA).FirstOrDefault();

                                CAJA caja = new CAJA
                                {
                                    TRANSACCION = (int)EnumTransaccionCaja.PTA_CAJA,
                                    FONDO = transaccion_caja.FONDO,
                                    TIPO_CAMBIO = NewTipoCambio,
                                    SOCIO = det.SOCIO,
                                    CORDOBA = 0.0M,
                                    DOLAR = Convert.ToDecimal(det.CUOTA),
                                    CONCEPTO = "Aplicación por planilla: " + planilla.periodo,
                                    ANULADA = "N",
                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                    FECHA_CREACION = fecha_pago,
                                    FECHA_TRANSACCION = fecha_pago,
                                    TIPO = "D"
                                };

                                // Same loan detail layout as the quick and regular branches.
                                CAJA_DETALLE caja_detalle = new CAJA_DETALLE
                                {
                                    CUOTA = det.CANT_CUOTA,
                                    CANTIDAD = det.CUOTA,
                                    INTERES = det.INTERES,
                                    SALDO_ACTUAL = det.SALDO_PRINCIPAL,
                                    PRESTAMO = det.APLICACION,                                    
                                    PERIODO = PeriodoInicio
                                };

                                // The receipt is numbered first so the detail can carry its ID
                                // before the shared SaveChanges.
                                Numerar(caja);
                                caja_detalle.ID_CAJA = caja.ID;
                                caja_detalle.CONSECUTIVO = caja.CONSECUTIVO;
                                caja_detalle.TRANSACCION_CAJA = caja.TRANSACCION;
                                entity.CAJA.Add(caja);
                                entity.CAJA_DETALLE.Add(caja_detalle);
                                entity.SaveChanges();

                                // The instalment is found by its key det.LINEA through the
                                // controller context and updated after the receipt is committed.
                                PRESTAMO_DETALLE entity2 = db.PRESTAMO_DETALLE.Find(det.LINEA);
                                entity2.PAGADA = "S";
                                entity2.ROC = caja.ID;
                                entity2.CONSECUTIVO = caja.CONSECUTIVO;
                                entity2.TRANSACCION_CAJA = caja.TRANSACCION;
                                entity2.FECHA_PAGO = fecha_pago;
                                entity2.USUARIO_PAGO = User.Identity.GetUserName();                                
                                entity2.TIPO_PAGO_PLANILLA = planilla.pago;
                                entity2.PERIODO = PeriodoInicio;
                                db.Entry(entity2).State = System.Data.Entity.EntityState.Modified;
                                db.SaveChanges();
                            }
                        }
                    }

                    // Funeral aid rows create a receipt in CORDOBA under the PTA_FUNERAL
                    // transaction. The detail line carries no loan or contribution reference.
                    List<spAplicacionPlanilla_Result> Data_Funeral = Detalle.Where(a => a.TIPO == "FUNERAL").ToList();

                    if (Data_Funeral.Count > 0)
                    {
                        foreach (var det in Data_Funeral)
                        {
                            //Debitar el pago en cuenta de 4
                            using (QuadeVanEntities entity = new QuadeVanEntities())
                            {
                                // The funeral fund comes from its own cash transaction
                                // configuration, not from PTA_CAJA.
                                TRANSACCION_CAJA transaccion_caja = db.TRANSACCION_CAJA.Where(f => f.ID_TRANSACCION_CAJA == (int)EnumTransaccionCaja.PTA_FUNERAL).FirstOrDefault();
                                // CUOTA goes into CORDOBA with DOLAR at 0, matching the
                                // contribution receipts rather than the loan receipts.
                                CAJA caja = new CAJA
                                {
                                    TRANSACCION = (int)EnumTransaccionCaja.PTA_FUNERAL,
                                    FONDO = transaccion_caja.FONDO,
                                    TIPO_CAMBIO = NewTipoCambio,
                                    SOCIO = det.SOCIO,
                                    CORDOBA = Convert.ToDecimal(det.CUOTA),
                                    DOLAR = 0.0M,
                                    CONCEPTO = "Aplicación por planilla: " + planilla.periodo,
                                    ANULADA = "N",
                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                    FECHA_CREACION = fecha_pago,
                                    FECHA_TRANSACCION = fecha_pago,
                                    TIPO = "D"
                                };

                                // Only the count, amount, interest, balance and period are
                                // recorded for funeral aid.
                                CAJA_DETALLE caja_detalle = new CAJA_DETALLE
                                {
                                    CUOTA = det.CANT_CUOTA,
                                    CANTIDAD = det.CUOTA,
                                    INTERES = det.INTERES,
                                    SALDO_ACTUAL = det.SALDO_PRINCIPAL,                                    
                                    PERIODO = PeriodoInicio
                                };

                                // Numbering and saving follow the same order as in the other
                                // branches.
                                Numerar(caja);
                                caja_detalle.ID_CAJA = caja.ID;
                                caja_detalle.CONSECUTIVO = caja.CONSECUTIVO;
                                caja_detalle.TRANSACCION_CAJA = caja.TRANSACCION;
                                entity.CAJA.Add(caja);
                                entity.CAJA_DETALLE.Add(caja_detalle);
                                entity.SaveChanges();

                                // The aid row is matched by period, member, unpaid state and
                                // SOCIO_OCURRENCIA equal to det.APLICACION rather than by a key.
                                // If two unpaid rows match, only the first one found is marked. If
                                // none matches, entity2 is null and the next line throws.
                                AYUDA_FUNERAL_DET entity2 = db.AYUDA_FUNERAL_DET.Where(a => a.PERIODO == PeriodoInicio && a.SOCIO == det.SOCIO && a.PAGADO == "N" && a.SOCIO_OCURRENCIA == det.APLICACION).FirstOrDefault();
                                entity2.PAGADO = "S";
                                entity2.FECHA_PAGO = fecha_pago;
                                entity2.USUARIO_PAGO = User.Identity.GetUserName();                                
                                // The aid row keeps the receipt's ID and consecutive, as the other
                                // paid rows do.
                                entity2.ROC = caja.ID;
                                entity2.CONSECUTIVO = caja.CONSECUTIVO;
                                db.Entry(entity2).State = System.Data.Entity.EntityState.Modified;
                                db.SaveChanges();
                            }
                        }
                    }

                    // The header is read by period and payment type only. It was already loaded
                    // into db by the ExistPlanilla query, so this returns that tracked instance.
                    PLANILLA encabezado = db.PLANILLA.Where(b => b.PERIODO == PeriodoInicio && b.TIPO_PAGO == planilla.pago).FirstOrDefault();
                    // Marking the state as Modified before the assignments still saves them,
                    // because EF writes every column of a Modified entity.
                    db.Entry(encabezado).State = System.Data.Entity.EntityState.Modified;
                    encabezado.APLICADO = "S";
                    encabezado.FECHA_APLICACION = DateTime.Now;
                    encabezado.USUARIO_APLICACION = User.Identity.GetUserName();
                    // The header is flagged applied only after every branch has finished. An
                    // exception in any earlier row leaves it at "N" while the rows already saved
                    // stay posted.
                    db.SaveChanges();

                    // On success the message is empty, as in Generar.
                    ok = true;
                }
            }
            else
            {
                // Also reached when the period text matched nothing, because the null ID finds no
                // planilla.
                ok = false;
                mensaje = "No ha generado esta Planilla";
            }

            // Same { status, message } shape as Generar.
            return new JsonResult { Data = new { status = ok, message = mensaje } };
        }


        #endregion

        #region Reportes

        /// <summary>
        /// Each report action resolves the period text to its ID and passes values by position into
        /// the report's Parameters collection, so the index order must match the parameter order
        /// defined in the report class. A period text that matches nothing sends a null ID to the
        /// report.
        /// </summary>
        public ActionResult P_Consolidada_Cordoba(string periodo, int tipopago)
        {

            // Same in-memory "NUMERO/YEAR" matching as in Generar, limited to the requested
            // payment type.
            string PeriodoInicio = db.PERIODO.Where(p => p.TIPO_PAGO == tipopago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == periodo).Select(p => p.ID).FirstOrDefault();

            // The report model is passed to the view as is; the view renders it with the
            // parameters fixed here.
            var model = new rpt_Planilla_Consolidad_Cordoba();
            model.Parameters[0].Value = PeriodoInicio;
            // Hiding each parameter stops the report viewer from showing its input, so the user
            // cannot change the period or payment type from the view.
            model.Parameters[0].Visible = false;
            model.Parameters[1].Value = tipopago;
            model.Parameters[1].Visible = false;
            return View(model);
        }

        /// <summary>
        /// Same pattern as the córdoba consolidated report: parameter 0 is the period ID and
        /// parameter 1 is the payment type.
        /// </summary>
        public ActionResult P_Consolidada_Dolar(string periodo, int tipopago)
        {

            string PeriodoInicio = db.PERIODO.Where(p => p.TIPO_PAGO == tipopago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == periodo).Select(p => p.ID).FirstOrDefault();

            var model = new rpt_Planilla_Consolidad_Dolar();
            model.Parameters[0].Value = PeriodoInicio;
            model.Parameters[0].Visible = false;
            model.Parameters[1].Value = tipopago;
            model.Parameters[1].Visible = false;
            return View(model);
        }

        /// <summary>
        /// Deduction report for the córdoba variant, with the same two positional parameters.
        /// </summary>
        public ActionResult P_Deduccion_PAgencia_Cordoba(string periodo, int tipopago)
        {

            string PeriodoInicio = db.PERIODO.Where(p => p.TIPO_PAGO == tipopago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == periodo).Select(p => p.ID).FirstOrDefault();

            var model = new rptDeduccion_PAgencia_Cordobas();
            model.Parameters[0].Value = PeriodoInicio;
            model.Parameters[0].Visible = false;
            model.Parameters[1].Value = tipopago;
            model.Parameters[1].Visible = false;
            return View(model);
        }

        /// <summary>
        /// Dollar counterpart of the previous action, with the same parameter order.
        /// </summary>
        public ActionResult P_Deduccion_PAgencia_Dolar(string periodo, int tipopago)
        {

            string PeriodoInicio = db.PERIODO.Where(p => p.TIPO_PAGO == tipopago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == periodo).Select(p => p.ID).FirstOrDefault();

            var model = new rptDeduccion_PAgencia_Dolar();
            model.Parameters[0].Value = PeriodoInicio;
            model.Parameters[0].Visible = false;
            model.Parameters[1].Value = tipopago;
            model.Parameters[1].Visible = false;
            return View(model);
        }


        /// <summary>
        /// Planilla report for the córdoba variant: period ID first, payment type second.
        /// </summary>
        public ActionResult P_Planilla_Cordoba(string periodo, int tipopago)
        {

            string PeriodoInicio = db.PERIODO.Where(p => p.TIPO_PAGO == tipopago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == periodo).Select(p => p.ID).FirstOrDefault();

            var model = new rptPlanilla_cordobas();
            model.Parameters[0].Value = PeriodoInicio;
            model.Parameters[0].Visible = false;
            model.Parameters[1].Value = tipopago;
            model.Parameters[1].Visible = false;
            return View(model);
        }

        /// <summary>
        /// tipopago is nullable here, unlike the sibling actions, so a request without it still
        /// binds and the lookup compares TIPO_PAGO with null. In the other actions a missing int
        /// makes MVC reject the call before it runs.
        /// </summary>
        public ActionResult P_Planilla_Dolar(string periodo, int? tipopago)
        {

            // With a null tipopago the period lookup is unlikely to match, and the report then
            // receives a null period.
            string PeriodoInicio = db.PERIODO.Where(p => p.TIPO_PAGO == tipopago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == periodo).Select(p => p.ID).FirstOrDefault();

            var model = new rptPlanilla_dolares();
            model.Parameters[0].Value = PeriodoInicio;
            model.Parameters[0].Visible = false;
            model.Parameters[1].Value = tipopago;
            model.Parameters[1].Visible = false;
            return View(model);
        }

        /// <summary>
        /// This report takes three parameters. The same period ID fills parameters 0 and 1, and the
        /// payment type goes in parameter 2.
        /// </summary>
        public ActionResult P_Det_Deduccion_Caja(string periodo, int tipopago)
        {

            string PeriodoInicio = db.PERIODO.Where(p => p.TIPO_PAGO == tipopago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == periodo).Select(p => p.ID).FirstOrDefault();

            var model = new rptDetalle_Deduccion_CajaFecha();
            model.Parameters[0].Value = PeriodoInicio;
            model.Parameters[0].Visible = false;
            // Parameter 1 repeats the value of parameter 0, so both positions refer to the one
            // selected period.
            model.Parameters[1].Value = PeriodoInicio;
            model.Parameters[1].Visible = false;
            model.Parameters[2].Value = tipopago;
            model.Parameters[2].Visible = false;
            return View(model);
        }
        /// <summary>
        /// Two positional parameters: period ID, then payment type.
        /// </summary>
        public ActionResult P_Det_Deduccion_Escolar(string periodo, int tipopago)
        {

            string PeriodoInicio = db.PERIODO.Where(p => p.TIPO_PAGO == tipopago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == periodo).Select(p => p.ID).FirstOrDefault();
            var model = new rptDetalle_Deduccion_Escolar();
            model.Parameters[0].Value = PeriodoInicio;
            model.Parameters[0].Visible = false;
            model.Parameters[1].Value = tipopago;
            model.Parameters[1].Visible = false;
            return View(model);
        }

        /// <summary>
        /// Two positional parameters: period ID, then payment type.
        /// </summary>
        public ActionResult P_Det_Deduccion_Ahorro(string periodo, int tipopago)
        {

            string PeriodoInicio = db.PERIODO.Where(p => p.TIPO_PAGO == tipopago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == periodo).Select(p => p.ID).FirstOrDefault();
            var model = new rptDetalle_Deduccion_Ahorro();
            model.Parameters[0].Value = PeriodoInicio;
            model.Parameters[0].Visible = false;
            model.Parameters[1].Value = tipopago;
            model.Parameters[1].Visible = false;
            return View(model);
        }

        /// <summary>
        /// Two positional parameters: period ID, then payment type.
        /// </summary>
        public ActionResult P_Det_Deduccion_Aportacion(string periodo, int tipopago)
        {
            string PeriodoInicio = db.PERIODO.Where(p => p.TIPO_PAGO == tipopago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == periodo).Select(p => p.ID).FirstOrDefault();
            var model = new rptDetalle_Deduccion_Aportacion();
            model.Parameters[0].Value = PeriodoInicio;
            model.Parameters[0].Visible = false;
            model.Parameters[1].Value = tipopago;
            model.Parameters[1].Visible = false;
            return View(model);
        }


        /// <summary>
        /// Three parameters, as in P_Det_Deduccion_Caja: the period ID twice, then the payment
        /// type.
        /// </summary>
        public ActionResult P_Planilla_caja(string periodo, int tipopago)
        {
            string PeriodoInicio = db.PERIODO.Where(p => p.TIPO_PAGO == tipopago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == periodo).Select(p => p.ID).FirstOrDefault();
            var model = new rpt_Planilla_Caja();
            model.Parameters[0].Value = PeriodoInicio;
            model.Parameters[0].Visible = false;
            // The second parameter gets the same period ID as the first.
            model.Parameters[1].Value = PeriodoInicio;
            model.Parameters[1].Visible = false;
            model.Parameters[2].Value = tipopago;
            model.Parameters[2].Visible = false;
            return View(model);
        }

        /// <summary>
        /// Per-agency report over a span of periods. Both ends are resolved separately from their
        /// "NUMERO/YEAR" texts for the same payment type, and the agency ID is passed through
        /// unchanged.
        /// </summary>
        public ActionResult rptPlanilla_Por_Agencia(string periodoInicio, string periodoFin, int tipopago, int agencia)
        {
            // The two lookups repeat the same database query; each end becomes null on its own if
            // its text matches no period.
            string InicioPeriodo = db.PERIODO.Where(p => p.TIPO_PAGO == tipopago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == periodoInicio).Select(p => p.ID).FirstOrDefault();
            string FinPeriodo = db.PERIODO.Where(p => p.TIPO_PAGO == tipopago).Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, p.ID }).ToList().Where(p => p.Periodo == periodoFin).Select(p => p.ID).FirstOrDefault();

            // Parameter order: start period ID, end period ID, payment type, agency.
            var model = new rptPlanilladeduccionAgencia();
            model.Parameters[0].Value = InicioPeriodo;
            model.Parameters[0].Visible = false;
            model.Parameters[1].Value = FinPeriodo;
            model.Parameters[1].Visible = false;
            model.Parameters[2].Value = tipopago;
            model.Parameters[2].Visible = false;
            model.Parameters[3].Value = agencia;
            model.Parameters[3].Visible = false;
            return View(model);

        }

        #endregion

        /// <summary>
        /// Shows the per-agency filter screen. It fills the payment type and agency dropdowns,
        /// whose selected IDs are then sent to rptPlanilla_Por_Agencia.
        /// </summary>
        public ActionResult Planilla_Por_Agencia()
        {
            // The ViewBag keys "pago" and "agencia" are the names the view's dropdowns bind to.
            ViewBag.pago = new SelectList(db.TIPO_PAGO, "ID", "DESCRIPCION");
            ViewBag.agencia = new SelectList(db.AGENCIA, "ID", "NOMBRE");
            return View();
        }

        /// <summary>
        /// Gives a payroll receipt the next number of its transaction's cash sequence (the shared
        /// "CAJA" sequence when the transaction has none), as the cash desk does, and advances it.
        /// </summary>
        private void Numerar(CAJA caja)
        {
            // The transaction's own "CAJA" row is tried first, and the row with a null TRANSACCION
            // only when none exists. At least one of them must exist, or consec is null and the
            // next line throws. AsNoTracking makes each call read the current database value; a
            // tracked query would keep returning the first loaded copy and could hand out the same
            // number twice within one request.
            CONSECUTIVOS consec = db.CONSECUTIVOS.AsNoTracking().Where(p => p.TIPO == "CAJA" && p.TRANSACCION == caja.TRANSACCION).FirstOrDefault()
                ?? db.CONSECUTIVOS.AsNoTracking().Where(p => p.TIPO == "CAJA" && p.TRANSACCION == null).FirstOrDefault();
            // The receipt's ID is the sequence's stored ULTIMO_VALOR as read, and CONSECUTIVO is
            // the sequence's own code. Callers then copy both into detail and source rows.
            caja.ID = consec.ULTIMO_VALOR;
            caja.CONSECUTIVO = consec.CONSECUTIVO;
            // The sequence is advanced through SolicitudLogic, outside the caller's context. The
            // next Numerar call re-reads it, which is why the lookup above must not be tracked.
            SolicitudLogic.ActualizarConsecutivo(caja.ID, "CAJA", caja.TRANSACCION, caja.CONSECUTIVO);
        }

        #region Dispose

        /// <summary>
        /// Disposes only the shared db context. The per-row and per-save contexts are disposed by
        /// their own using blocks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // db is disposed only when called from Dispose(), not from a finalizer.
            if (disposing)
            {
                db.Dispose();
            }
            // The base Controller dispose still runs whatever the value of disposing.
            base.Dispose(disposing);
        }
        #endregion
    }
}
