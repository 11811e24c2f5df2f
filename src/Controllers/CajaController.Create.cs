/*
 * Records one cash-desk movement for a member and answers with JSON telling the caller whether it
 * was stored. The action reads the fund tied to the transaction type, its ceiling and balances,
 * the member, the receipt sequence and the open period, then dispatches on caja.transaccion to one
 * of seven branches. Each branch applies its own rules and writes a CAJA row through a fresh
 * context named cre, plus, per branch, denominations, detail rows, fund or savings balances and
 * paid flags, some through the controller's db. Rejections set a message and fall through to the
 * shared return; save validation errors return early.
 */
using QuadeVan.Models;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Web.Mvc;
using LogicaNegocio = QuadeVan.Models.LogicaNegocio;
using static QuadeVan.Utilidades.stm3w_Enums;

namespace QuadeVan.Controllers
{
    public partial class CajaController : Controller
    {
        /// <summary>
        /// Only POST requests reach this action. Every path that returns produces the same
        /// anonymous object with Error, ErrorDescripcion, LoteDiario, SolicitudTraccionCaja, dato,
        /// dato2 and caja.consecutivo, so the client reads the same fields whatever branch ran.
        /// Apart from the entity validation exceptions caught inside the branches, and the
        /// contribution branch, which catches any exception from its single SaveChanges, exceptions
        /// such as a failed Convert call or a database error are not caught here and leave the
        /// action as exceptions rather than as JSON.
        /// </summary>
        [HttpPost]
        public JsonResult Create(QuadeVan.Models.ViewModels.CajaViewModel caja)
        {
            // Sent back as true only once a branch has saved its CAJA row. It starts false, every
            // rule rejection writes false again, every validation catch sets false before
            // returning, and an invalid model leaves it false with an empty message, so the client
            // should treat it as the success flag of the response.
            bool Error = false;
            // Message for the client. Rule rejections overwrite it with one sentence, whereas the
            // validation catches append each formatted message directly after the previous one
            // with no separator, so several validation errors arrive as one continuous run of
            // text.
            string ErrorDescripcion = "";


            // LoteDiario and SolicitudTraccionCaja both receive the saved CAJA ID right after a
            // branch's first successful insert and are returned side by side. On a rejection that
            // happens before that insert they stay empty, so an empty value tells the client that
            // no receipt was written.
            string LoteDiario = "";
            string SolicitudTraccionCaja = "";
            // Set to "DIVISAS" only by branches 1 and 2, before their percentage checks, so every
            // other transaction type returns it empty, and branches 1 and 2 return it even when
            // the percentage gate then refuses the operation.
            string dato = "";
            // Echo of caja.transaccion, written only on paths that reach their main writes. In
            // branches 1 and 2 it is written only inside the FormaPago "E" block, so other
            // accepted forms of payment there return 0 even though the CAJA row was saved; the
            // funeral branch likewise sets it only in its "E" block.
            int dato2 = 0;
            // Ceiling of the fund, TIPO_FONDO.MONTO; only the reimbursement branch uses it, to cap
            // the remaining balance plus the new amount. It is 0 when no fund row matches.
            var montoFondo = 0.00m;
            // Nullable fund balances: restante holds SALDO_RESTANTE and actual holds SALDO_ACTUAL
            // as read before this request writes anything. Both are forced to 0 below when null,
            // so the arithmetic in the branches never produces a null result.
            decimal? restante = null;
            // New SALDO_ACTUAL computed by branches 1 and 2 from actual plus the entered amount;
            // it is stored in the fund only on their FormaPago "E" path.
            var actual_calculado = 0.00m;
            decimal? actual = null;
            // Period ID used by the funeral, loan-with-savings and contribution branches. It stays
            // "" for loan payments with any other form of payment, while the savings deposit
            // branch uses periodo_caja from the start of the request instead.
            var periodo = "";
            decimal Reembso = 0.00M;
            // Fund usage figure returned by AlertaFondo and compared with 60 and 100 by branches
            // 1, 2 and the funeral branch. When the fund is 7 the call is skipped and it stays 0,
            // so those comparisons always let the save through.
            decimal porcentaje = 0.00M;


            // Reimbursement total, the current remaining balance plus the new córdoba amount; it
            // is assigned only in branch 3, right before its comparison with the ceiling.
            decimal montoRE;
            // Model binding errors skip every lookup and write; the response then carries Error
            // false and an empty ErrorDescripcion.
            if (ModelState.IsValid)
            {
                //se valida la transaccion
                var fondo = db.TRANSACCION_CAJA.Where(f => f.ID_TRANSACCION_CAJA == caja.transaccion).Select(f => f.FONDO).FirstOrDefault();
                // The fund comes from the TRANSACCION_CAJA row of the requested type. If none
                // matches, FirstOrDefault yields the default value, the three TIPO_FONDO queries
                // below find no row, the ceiling stays 0 and both balances come back null until
                // reset to 0. The three queries each read one column of the same fund row.
                if (fondo != 7)
                {
                    //VALOR DEL FONDO 
                    //VERIFICA EL PORCENTAJE JUNTO CON EL TIPO DE CAMBIO POR QUE PUEDE VARIAR
                    porcentaje = AlertaFondo(fondo);


                }

                //TOTAL DEL FONDO
                montoFondo = db.TIPO_FONDO.Where(m => m.ID == fondo).Select(m => m.MONTO).FirstOrDefault();
                //SALDO RESTANTE
                restante = db.TIPO_FONDO.Where(m => m.ID == fondo).Select(m => m.SALDO_RESTANTE).FirstOrDefault();
                //SALDO ACTUAL
                actual = db.TIPO_FONDO.Where(m => m.ID == fondo).Select(m => m.SALDO_ACTUAL).FirstOrDefault();
                //Buscando el tipo de pago del Socio
                var socio = db.PERSONA.FirstOrDefault(p => p.ID == caja.socio);

                // Nullable<decimal>.ToString() returns an empty string when there is no value, so
                // this is a null test: a fund row whose SALDO_ACTUAL is null, or no fund row at
                // all, continues with actual 0.00, while a value such as 1500.25 is kept as read.
                if (string.IsNullOrEmpty(actual.ToString()))
                {
                    actual = 0.00M;
                }
                // Same null test for the remaining balance, so expressions like restante + amount
                // in the branches always have a value to add to.
                if (string.IsNullOrEmpty(restante.ToString()))
                {
                    restante = 0.00M;
                }

                //hace la busqueda en la tabla 
                var consecutivo = db.CONSECUTIVOS.Where(x => x.TIPO == "CAJA"
                && x.TRANSACCION == caja.transaccion).Select(p => p.ULTIMO_VALOR).FirstOrDefault();

                //si es null hace la busquea de nuevo pero con el consecutivo para las que no tienen transaccion 
                if (consecutivo == null)
                {
                    // Runs only when the first query gave null, either because no CAJA sequence
                    // row exists for this transaction type or because its ULTIMO_VALOR is null; it
                    // then takes the CAJA row whose TRANSACCION is null.
                    consecutivo = db.CONSECUTIVOS.Where(x => x.TIPO == "CAJA"
                    && x.TRANSACCION == null).Select(p => p.ULTIMO_VALOR).FirstOrDefault();
                }

                //si no existe en la base de datos 
                if (string.IsNullOrEmpty(consecutivo))
                {
                    // With no sequence value at all, nothing is read further and nothing is
                    // written; the client gets Error false with this message through the final
                    // return.
                    Error = false;
                    ErrorDescripcion = "Debe configurar un consecutivo para la Caja";
                }
                //en caso que si 
                else
                {
                   

                    // Both strings must parse as integers, otherwise Convert.ToInt32 throws
                    // FormatException; a null string converts to 0. The larger number wins: stored
                    // "105" against submitted "100" turns the receipt ID into "105", while
                    // submitted "110" against stored "105" keeps "110".
                    if (Convert.ToInt32(consecutivo) > Convert.ToInt32(caja.ID))
                    {
                        // The adjusted caja.ID becomes CAJA.ID and the input of ProximoCodigo in
                        // most branches; the loan branch instead writes consecutivo itself as the
                        // receipt ID.
                        caja.ID = consecutivo;
                    }
                    //busca el periodo 
                    var periodo_caja = db.spGetPeriodo(DateTime.Now, socio.TIPO_PAGO, 1).FirstOrDefault();
                    // spGetPeriodo receives the current date and time, the member's TIPO_PAGO and
                    // 1, and only its first result is kept. The member must exist, because
                    // socio.TIPO_PAGO is read without a null check. An empty or missing result
                    // stops the request with the message below and nothing is written.
                    if (string.IsNullOrEmpty(periodo_caja))
                    {
                        ErrorDescripcion = "El Periodo no existe";
                        Error = false;
                    }
                    else
                    {
                        //busca el estado del periodo
                        var estado = db.PERIODO.Where(x => x.ID == periodo_caja && x.TIPO_PAGO == socio.TIPO_PAGO).Select(p => p.ESTADO).FirstOrDefault();
                        // Only a period whose ESTADO is exactly "A" lets any branch run; any other
                        // value, or no PERIODO row for that ID and payment type, goes to "El
                        // Periodo actual esta cerrado" at the end. The funeral branch checks a
                        // second, separate period on top of this one.
                        if (estado == "A")
                        {
                            // Transaction 1. Forms of payment "AA" and "D" are refused; any other
                            // value goes on to the percentage checks, and only "E" also records
                            // denominations and changes the fund balances.
                            if (caja.transaccion == 1)
                            {
                                //realiza la validacion que si es al credito que este no pare por que no aplica
                                if (caja.FormaPago == "AA")
                                {
                                    Error = false;
                                    ErrorDescripcion = "Esta forma de pago no aplica para esta transaccion";

                                }
                                 else if (caja.FormaPago == "D")
                                {
                                    Error = false;
                                    ErrorDescripcion = "Esta forma de pago no aplica para esta transacción";

                                }
                                else
                                {

                                    // ESTABLECIENDO CALCULOS PARA ACTUALIZAR SALDO RESTANTE y SALDO ACTUAL en TIPO FONDO
                                    dato = "DIVISAS";
                                    // Worked example: actual 500, cantR 100, restante 300 and
                                    // cantE 40 give actual_calculado 600 and restante 340; the
                                    // stored SALDO_RESTANTE later subtracts cantR once more and
                                    // ends at 240. Both values are computed before the percentage
                                    // gate, which may still refuse the operation, in which case
                                    // nothing is written.
                                    actual_calculado = Convert.ToDecimal(actual) + Convert.ToDecimal(caja.cantR);
                                    restante = restante + Convert.ToDecimal(caja.cantE);

                                    //COMPARANDO PORCENTAJE DEL FONDO
                                    if (porcentaje >= 60.0m)
                                    {
                                        // The checks run in order and the last matching one keeps
                                        // its message: porcentaje 45 goes on to the save, 75 keeps
                                        // the 60% message and saves nothing, and 100 first sets
                                        // the 60% message and then replaces it with the exhausted
                                        // one. Only values under 60 reach the save.
                                        Error = false;
                                        ErrorDescripcion = "El fondo para esta transacción ya agoto su 60%, favor proceda a realizar un reembolso para continuar";
                                    }
                                    if (porcentaje >= 100.0m)
                                    {
                                        Error = false;
                                        ErrorDescripcion = "El fondo para esta transacción ya se agoto, favor proceda a realizar un reembolso para continuar";
                                    }
                                    else if (porcentaje < 60.0m)
                                    {
                                        //guarda el registro
                                        using (QuadeVanEntities cre = new QuadeVanEntities())
                                        {
                                            // The row is built in cre, a context created only for
                                            // this save, not in the controller's db. Fields come
                                            // from the view model, with FONDO from the lookup
                                            // above, ANULADA "N", TIPO "D", the identity name of
                                            // the current user and DateTime.Now for both creation
                                            // and transaction dates.
                                            var cajas = new CAJA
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
                                                USUARIO_CREACION = this.User.Identity.GetUserName(),
                                                FECHA_CREACION = DateTime.Now,
                                                FECHA_TRANSACCION = DateTime.Now,
                                                TIPO = "D",
                                            };
                                            // Adding only tracks the row; it reaches the database
                                            // at the first SaveChanges inside the transaction
                                            // below, where a validation error is caught and rolled
                                            // back.
                                            cre.CAJA.Add(cajas);

                                            // Every SaveChanges on cre from here to Commit belongs
                                            // to this database transaction: the CAJA row, the
                                            // sequence update and each denomination row are
                                            // committed or rolled back together. The fund change
                                            // further down is saved through db, which is a
                                            // different context, so it is not part of this
                                            // transaction.
                                            using (var dbtran = cre.Database.BeginTransaction())
                                            {

                                                // Only DbEntityValidationException is caught. Any
                                                // other exception, from EF, the database or a
                                                // missing row, leaves the action without reaching
                                                // Commit and without a JSON answer.
                                                try
                                                {
                                                    // Saving first makes the receipt exist before the
                                                    // sequence advances; if this save fails validation,
                                                    // LoteDiario and SolicitudTraccionCaja are still
                                                    // empty in the returned JSON.
                                                    cre.SaveChanges();
                                                    LoteDiario = cajas.ID;
                                                    SolicitudTraccionCaja = cajas.ID;
                                                    // ProximoCodigo gets the receipt ID just used and
                                                    // its length plus one; its result becomes the next
                                                    // ULTIMO_VALOR of the sequence row selected by
                                                    // caja.consecutivo, which is a different key from
                                                    // the TIPO and TRANSACCION lookup at the top of the
                                                    // action.
                                                    var proxc = LogicaNegocio.SolicitudLogic.ProximoCodigo(caja.ID, caja.ID.Length + 1);
                                                    // caja.consecutivo must match a CONSECUTIVOS row,
                                                    // because codigo is handed to Entry and written to
                                                    // without a null check.
                                                    var codigo = cre.CONSECUTIVOS.Where(p => p.CONSECUTIVO == caja.consecutivo).FirstOrDefault();

                                                    //SE HACE UN UPDATE A LA TABLA CONSECUTIVOS PARA ACTUALIZAR EL ULTIMO VALOR
                                                    cre.Entry(codigo).State = EntityState.Modified;
                                                    codigo.ULTIMO_VALOR = proxc;
                                                    // The sequence update is saved inside the same
                                                    // transaction, so a rollback restores the old
                                                    // ULTIMO_VALOR together with removing the CAJA row.
                                                    cre.SaveChanges();


                                                    // si es al credito actualiza el monto total
                                                    if (caja.FormaPago == "E")
                                                    {
                                                        //En caso de que se de Entrada o Entrega
                                                        //antes de realizar el cálculo hay que guardar las denominaciones para cálculos

                                                        if (caja.Denominaciones_Entregadas != null)
                                                        {
                                                            // Delivered and received denominations go to the
                                                            // same DENOMINACION_CAJA table with the same field
                                                            // mapping; only the source list differs, and each
                                                            // row's own RECIBIDA and ENTREGADA values carry the
                                                            // difference. A null list is skipped, and rows whose
                                                            // CANTIDAD is empty, zero or negative are left out.
                                                            foreach (var rowS in caja.Denominaciones_Entregadas)
                                                            {

                                                                //asegurandonos que no hay una linea vacia
                                                                if (!string.IsNullOrEmpty(rowS.CANTIDAD.ToString()) && rowS.CANTIDAD > 0)
                                                                {
                                                                    //insertando registro a tabla detalle de caja
                                                                    var dc = new DENOMINACION_CAJA
                                                                    {
                                                                        TRANSACCION_CAJA = caja.transaccion,//tipo de transaccion
                                                                        ID_CAJA = cajas.ID,//id caja 
                                                                        CONSECUTIVO = caja.consecutivo,//identificador de la caja
                                                                        DENOMINACION = rowS.DENOMINACION,//denominacion
                                                                        FECHA_TRANSACCION = DateTime.Now,// fecha de la transaccion
                                                                        CANTIDAD = rowS.CANTIDAD,//cantidad del detalle
                                                                        FECHA_CREACION = DateTime.Now,//fecha de la creacion del detalle
                                                                        USUARIO_CREACION = User.Identity.GetUserName(),
                                                                        RECIBIDA = rowS.RECIBIDA,//cantidad de monedas recibidas
                                                                        ENTREGADA = rowS.ENTREGADA, //cantidad de monedas entregadas
                                                                    };
                                                                    cre.DENOMINACION_CAJA.Add(dc);
                                                                    // Each row is saved on its own, still inside the
                                                                    // transaction, so a validation error on, say, the
                                                                    // fifth denomination also rolls back the four
                                                                    // already saved and the CAJA row.
                                                                    cre.SaveChanges();

                                                                }
                                                            }
                                                        }
                                                        //En caso de que se de Entrada o Entrega
                                                        //antes de realizar el cálculo hay que guardar las denominaciones para cálculos

                                                        if (caja.Denominaciones_Recibidas != null)
                                                        {
                                                            // Same filter and mapping as the delivered list; a
                                                            // denomination present in both lists produces two
                                                            // rows, one per list.
                                                            foreach (var rowS in caja.Denominaciones_Recibidas)
                                                            {

                                                                //asegurandonos que no hay una linea vacia
                                                                if (!string.IsNullOrEmpty(rowS.CANTIDAD.ToString()) && rowS.CANTIDAD > 0)
                                                                {
                                                                    //insertando registro a tabla detalle de caja
                                                                    var dc = new DENOMINACION_CAJA
                                                                    {
                                                                        TRANSACCION_CAJA = caja.transaccion,//tipo de transaccion
                                                                        ID_CAJA = cajas.ID,//id caja 
                                                                        CONSECUTIVO = caja.consecutivo,//identificador de la caja
                                                                        DENOMINACION = rowS.DENOMINACION,//denominacion
                                                                        FECHA_TRANSACCION = DateTime.Now,// fecha de la transaccion
                                                                        CANTIDAD = rowS.CANTIDAD,//cantidad del detalle
                                                                        FECHA_CREACION = DateTime.Now,//fecha de la creacion del detalle
                                                                        USUARIO_CREACION = User.Identity.GetUserName(),
                                                                        RECIBIDA = rowS.RECIBIDA,//cantidad de monedas recibidas
                                                                        ENTREGADA = rowS.ENTREGADA, //cantidad de monedas entregadas
                                                                    };
                                                                    // Saved one by one like the delivered rows, within
                                                                    // the same transaction.
                                                                    cre.DENOMINACION_CAJA.Add(dc);
                                                                    cre.SaveChanges();
                                                                }

                                                            }
                                                        }


                                                        //Buscando el tipo de fondo
                                                        TIPO_FONDO tp = db.TIPO_FONDO.Find(fondo);
                                                        // The fund row is loaded and saved through db, not
                                                        // cre, so this write stands outside the cre
                                                        // transaction. With the earlier example it stores
                                                        // SALDO_ACTUAL 600 and SALDO_RESTANTE 340 - 100 =
                                                        // 240. Without FormaPago "E" this block is skipped
                                                        // and the fund balances stay as they were.
                                                        tp.SALDO_ACTUAL = actual_calculado;
                                                        tp.SALDO_RESTANTE = restante - Convert.ToDecimal(caja.cantR);
                                                        db.Entry(tp).State = EntityState.Modified;
                                                        db.SaveChanges();
                                                        dato2 = caja.transaccion;
                                                    }

                                                    Error = true;
                                                    // Commit makes the CAJA row, the sequence step and
                                                    // the denominations permanent in one step, after the
                                                    // fund save has already succeeded.
                                                    dbtran.Commit();
                                                }
                                                catch (DbEntityValidationException e)
                                                {
                                                    // Also reached when db.SaveChanges on the fund fails
                                                    // validation; in both cases the cre writes are
                                                    // rolled back. Each entity's errors are then
                                                    // flattened into ErrorDescripcion with the pattern
                                                    // "Error '<message>' occurred in <entity type> at
                                                    // <property>", one appended after another.
                                                    dbtran.Rollback();
                                                    foreach (var eve in e.EntityValidationErrors)
                                                    {
                                                        var entity = eve.Entry;
                                                        var entityErrorMessage = entity.Entity.GetType().Name;
                                                        foreach (var ve in eve.ValidationErrors)
                                                        {
                                                            string errorMessage = string.Format("Error '{0}' occurred in {1} at {2}",
                                                                                     ve.ErrorMessage, entityErrorMessage, ve.PropertyName);

                                                            ErrorDescripcion += errorMessage;       
                                                        }
                                                    }
                                                    Error = false;
                                                    // Returns at once with Error false and the collected
                                                    // messages. LoteDiario and SolicitudTraccionCaja may
                                                    // already hold the CAJA ID if the failure came after
                                                    // the first save, even though that row has just been
                                                    // rolled back.
                                                    return new JsonResult
                                                    {
                                                        Data = new { Error, ErrorDescripcion, LoteDiario, SolicitudTraccionCaja, dato, dato2, caja.consecutivo }
                                                    };
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                            //HACIENDO RETIROS
                            //Error es en caso que haya una excepcion en el codigo 
                            //Error descripcion es si hay una validacion de en la base de datos
                            //si no hay ninguno de estos casos se procede a realizar la creacion de la caja con su detalle 
                            //si  hay errores se realizara un Rollback
                            else if (caja.transaccion == 2)
                            {
                                // Transaction 2 follows branch 1 step for step, with the same
                                // refused forms of payment "AA" and "D", but takes its amounts
                                // from cantRD and cantED.
                                if (caja.FormaPago == "AA")
                                {
                                    Error = false;
                                    ErrorDescripcion = "Esta forma de pago no aplica para esta transacción";
                                }
                                else if (caja.FormaPago == "D")
                                {
                                    Error = false;
                                    ErrorDescripcion = "Esta forma de pago no aplica para esta transacción";
                                }
                                else
                                {

                                    dato = "DIVISAS";
                                    // Worked example: actual 800, cantRD 200, restante 500 and
                                    // cantED 50 give actual_calculado 1000 and restante 550; on
                                    // the FormaPago "E" path the fund later gets SALDO_ACTUAL 1000
                                    // and SALDO_RESTANTE 550 - 200 = 350.
                                    actual_calculado = Convert.ToDecimal(actual) + Convert.ToDecimal(caja.cantRD);
                                    restante = restante + Convert.ToDecimal(caja.cantED);

                                    //COMPARANDO PORCENTAJE DEL FONDO
                                    if (porcentaje >= 60.0m)
                                    {
                                        Error = false;
                                        ErrorDescripcion = "El fondo para esta transacción ya agoto su 60%, favor proceda a realizar un reembolso para continuar";
                                    }
                                    if (porcentaje >= 100.0m)
                                    {
                                        Error = false;
                                        ErrorDescripcion = "El fondo para esta transacción ya se agoto, favor proceda a realizar un reembolso para continuar";
                                    }
                                    else if (porcentaje < 60.0m)
                                    {
                                        //Hacer validacion de porcentaje del fondo
                                        if (Reembso >= 60.0M)
                                        {
                                            Error = false;
                                            ErrorDescripcion = "El fondo en cordobas para esta transacción ya agoto su 60%, favor proceda a realizar un reembolso para continuar";
                                        }
                                        if (Reembso == 100.0M)
                                        {
                                            Error = false;
                                            ErrorDescripcion = "El fondo en cordobas para esta transacción ya se agoto, favor proceda a realizar un reembolso para continuar";
                                        }
                                        else
                                        {
                                            //guarda el registro
                                            using (QuadeVanEntities cre = new QuadeVanEntities())
                                            {
                                                // Save path of branch 2, reached when porcentaje is
                                                // under 60; the row is built exactly as in branch 1
                                                // and carries transaccion 2.
                                                var cajas = new CAJA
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
                                                    USUARIO_CREACION = this.User.Identity.GetUserName(),
                                                    FECHA_CREACION = DateTime.Now,
                                                    FECHA_TRANSACCION = DateTime.Now,
                                                    TIPO = "D",
                                                };
                                                cre.CAJA.Add(cajas);

                                                // As in branch 1, the CAJA insert, the sequence step
                                                // and the denominations share this transaction,
                                                // while the fund update below goes through db.
                                                using (var dbtran = cre.Database.BeginTransaction())
                                                {

                                                    try
                                                    {
                                                        cre.SaveChanges();
                                                        LoteDiario = cajas.ID;
                                                        SolicitudTraccionCaja = cajas.ID;

                                                        // Sequence step identical to branch 1: ProximoCodigo
                                                        // of the adjusted receipt ID is written to the
                                                        // CONSECUTIVOS row matched by caja.consecutivo and
                                                        // saved in the transaction.
                                                        var proxc = LogicaNegocio.SolicitudLogic.ProximoCodigo(caja.ID, caja.ID.Length + 1);
                                                        var codigo = cre.CONSECUTIVOS.Where(p => p.CONSECUTIVO == caja.consecutivo).FirstOrDefault();

                                                        //SE HACE UN UPDATE A LA TABLA CONSECUTIVOS PARA ACTUALIZAR EL ULTIMO VALOR
                                                        cre.Entry(codigo).State = EntityState.Modified;
                                                        codigo.ULTIMO_VALOR = proxc;
                                                        cre.SaveChanges();


                                                        // si es al credito actualiza el monto total
                                                        if (caja.FormaPago == "E")
                                                        {
                                                            //En caso de que se de Entrada o Entrega
                                                            //antes de realizar el cálculo hay que guardar las denominaciones para cálculos

                                                            if (caja.Denominaciones_Entregadas != null)
                                                            {
                                                                // Delivered denominations, filtered and saved row by
                                                                // row exactly as in branch 1.
                                                                foreach (var rowS in caja.Denominaciones_Entregadas)
                                                                {

                                                                    //asegurandonos que no hay una linea vacia
                                                                    if (!string.IsNullOrEmpty(rowS.CANTIDAD.ToString()) && rowS.CANTIDAD > 0)
                                                                    {
                                                                        //insertando registro a tabla detalle de caja
                                                                        var dc = new DENOMINACION_CAJA
                                                                        {
                                                                            TRANSACCION_CAJA = caja.transaccion,//tipo de transaccion
                                                                            ID_CAJA = cajas.ID,//id caja 
                                                                            CONSECUTIVO = caja.consecutivo,//identificador de la caja
                                                                            DENOMINACION = rowS.DENOMINACION,//denominacion
                                                                            FECHA_TRANSACCION = DateTime.Now,// fecha de la transaccion
                                                                            CANTIDAD = rowS.CANTIDAD,//cantidad del detalle
                                                                            FECHA_CREACION = DateTime.Now,//fecha de la creacion del detalle
                                                                            USUARIO_CREACION = User.Identity.GetUserName(),
                                                                            RECIBIDA = rowS.RECIBIDA,//cantidad de monedas recibidas
                                                                            ENTREGADA = rowS.ENTREGADA, //cantidad de monedas entregadas
                                                                        };
                                                                        cre.DENOMINACION_CAJA.Add(dc);
                                                                        cre.SaveChanges();

                                                                    }
                                                                }
                                                            }

                                                            // Received denominations, same filter and mapping.
                                                            if (caja.Denominaciones_Recibidas != null)
                                                            {
                                                                foreach (var rowS in caja.Denominaciones_Recibidas)
                                                                {

                                                                    //asegurandonos que no hay una linea vacia
                                                                    if (!string.IsNullOrEmpty(rowS.CANTIDAD.ToString()) && rowS.CANTIDAD > 0)
                                                                    {
                                                                        //insertando registro a tabla detalle de caja
                                                                        var dc = new DENOMINACION_CAJA
                                                                        {
                                                                            TRANSACCION_CAJA = caja.transaccion,//tipo de transaccion
                                                                            ID_CAJA = cajas.ID,//id caja 
                                                                            CONSECUTIVO = caja.consecutivo,//identificador de la caja
                                                                            DENOMINACION = rowS.DENOMINACION,//denominacion
                                                                            FECHA_TRANSACCION = DateTime.Now,// fecha de la transaccion
                                                                            CANTIDAD = rowS.CANTIDAD,//cantidad del detalle
                                                                            FECHA_CREACION = DateTime.Now,//fecha de la creacion del detalle
                                                                            USUARIO_CREACION = User.Identity.GetUserName(),
                                                                            RECIBIDA = rowS.RECIBIDA,//cantidad de monedas recibidas
                                                                            ENTREGADA = rowS.ENTREGADA, //cantidad de monedas entregadas
                                                                        };
                                                                        cre.DENOMINACION_CAJA.Add(dc);
                                                                        cre.SaveChanges();
                                                                    }

                                                                }
                                                            }

                                                            //Buscando el tipo de fondo
                                                            TIPO_FONDO tp = db.TIPO_FONDO.Find(fondo);
                                                            // SALDO_ACTUAL takes actual plus cantRD, and
                                                            // SALDO_RESTANTE subtracts cantRD from restante,
                                                            // which already includes cantED; the save runs
                                                            // through db.
                                                            tp.SALDO_ACTUAL = actual_calculado;
                                                            tp.SALDO_RESTANTE = (restante - Convert.ToDecimal(caja.cantRD));
                                                            db.Entry(tp).State = EntityState.Modified;
                                                            db.SaveChanges();
                                                            dato2 = caja.transaccion;
                                                        }

                                                        Error = true;
                                                        // Commit of the cre writes; on a validation error,
                                                        // including one from the fund save, the catch below
                                                        // rolls back and returns early as in branch 1.
                                                        dbtran.Commit();
                                                    }
                                                    catch (DbEntityValidationException e)
                                                    {
                                                        dbtran.Rollback();
                                                        foreach (var eve in e.EntityValidationErrors)
                                                        {
                                                            var entity = eve.Entry;
                                                            var entityErrorMessage = entity.Entity.GetType().Name;
                                                            foreach (var ve in eve.ValidationErrors)
                                                            {
                                                                string errorMessage = string.Format("Error '{0}' occurred in {1} at {2}",
                                                                                         ve.ErrorMessage, entityErrorMessage, ve.PropertyName);
                                                                ErrorDescripcion += errorMessage;
                                                            }
                                                        }
                                                        Error = false;
                                                        return new JsonResult
                                                        {
                                                            Data = new { Error, ErrorDescripcion, LoteDiario, SolicitudTraccionCaja, dato, dato2, caja.consecutivo }
                                                        };
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            //HACIENDO REEMBOLSO
                            else if (caja.transaccion == 3)
                            {
                                // Reimbursement: only "AA" is refused, and unlike branches 1 and 2
                                // there is no percentage gate; the limit is the fund ceiling
                                // instead, and no "DIVISAS" marker is returned.
                                if (caja.FormaPago == "AA")
                                {
                                    Error = false;
                                    ErrorDescripcion = "Esta forma de pago no aplica para esta transaccion";
                                }
                                else
                                {
                                    // Worked example: ceiling montoFondo 10000 and restante 8000.
                                    // A monto_cordoba of 2500 gives 10500 and is refused; 2000
                                    // gives exactly 10000 and passes, because only a total
                                    // strictly above the ceiling is rejected.
                                    montoRE = Convert.ToDecimal(restante) + caja.monto_cordoba;
                                    if (montoRE > montoFondo)
                                    {
                                        Error = false;
                                        ErrorDescripcion = "El reembolso más el saldo del fondo supera el techo del mismo";
                                    }
                                    else
                                    {
                                        //guarda el registro
                                        using (QuadeVanEntities cre = new QuadeVanEntities())
                                        {
                                            // Receipt row built with the same fields as in the
                                            // other branches, carrying transaccion 3.
                                            var cajas = new CAJA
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
                                                USUARIO_CREACION = this.User.Identity.GetUserName(),
                                                FECHA_CREACION = DateTime.Now,
                                                FECHA_TRANSACCION = DateTime.Now,
                                                TIPO = "D",
                                            };
                                            cre.CAJA.Add(cajas);
                                            try
                                            {
                                                using (var dbtran = cre.Database.BeginTransaction())
                                                {

                                                    try
                                                    {

                                                        // Inserts the CAJA row inside the transaction before
                                                        // the sequence is advanced, so the new ID is known
                                                        // when the sequence call runs.
                                                        cre.SaveChanges();
                                                        LoteDiario = cajas.ID;
                                                        SolicitudTraccionCaja = cajas.ID;
                                                        // Unlike branches 1 and 2, the sequence is advanced
                                                        // by ActualizarConsecutivo, which receives the new
                                                        // receipt ID, "CAJA", the transaction type and
                                                        // caja.consecutivo; ProximoCodigo is not called
                                                        // here.
                                                        LogicaNegocio.SolicitudLogic.ActualizarConsecutivo(SolicitudTraccionCaja, "CAJA", caja.transaccion, caja.consecutivo);
                                                        // si es al credito actualiza el monto total
                                                        if (caja.FormaPago == "E")
                                                        {
                                                            //En caso de que se de Entrada o Entrega
                                                            //antes de realizar el cálculo hay que guardar las denominaciones para cálculos

                                                            if (caja.Denominaciones_Entregadas != null)
                                                            {
                                                                foreach (var rowS in caja.Denominaciones_Entregadas)
                                                                {

                                                                    //asegurandonos que no hay una linea vacia
                                                                    if (!string.IsNullOrEmpty(rowS.CANTIDAD.ToString()) && rowS.CANTIDAD > 0)
                                                                    {
                                                                        //insertando registro a tabla detalle de caja
                                                                        var dc = new DENOMINACION_CAJA
                                                                        {
                                                                            TRANSACCION_CAJA = caja.transaccion,//tipo de transaccion
                                                                            ID_CAJA = cajas.ID,//id caja 
                                                                            CONSECUTIVO = caja.consecutivo,//identificador de la caja
                                                                            DENOMINACION = rowS.DENOMINACION,//denominacion
                                                                            FECHA_TRANSACCION = DateTime.Now,// fecha de la transaccion
                                                                            CANTIDAD = rowS.CANTIDAD,//cantidad del detalle
                                                                            FECHA_CREACION = DateTime.Now,//fecha de la creacion del detalle
                                                                            USUARIO_CREACION = User.Identity.GetUserName(),
                                                                            RECIBIDA = rowS.RECIBIDA,//cantidad de monedas recibidas
                                                                            ENTREGADA = rowS.ENTREGADA, //cantidad de monedas entregadas
                                                                        };
                                                                        cre.DENOMINACION_CAJA.Add(dc);
                                                                        cre.SaveChanges();

                                                                    }
                                                                }
                                                            }

                                                            if (caja.Denominaciones_Recibidas != null)
                                                            {
                                                                foreach (var rowS in caja.Denominaciones_Recibidas)
                                                                {

                                                                    //asegurandonos que no hay una linea vacia
                                                                    if (!string.IsNullOrEmpty(rowS.CANTIDAD.ToString()) && rowS.CANTIDAD > 0)
                                                                    {
                                                                        //insertando registro a tabla detalle de caja
                                                                        var dc = new DENOMINACION_CAJA
                                                                        {
                                                                            TRANSACCION_CAJA = caja.transaccion,//tipo de transaccion
                                                                            ID_CAJA = cajas.ID,//id caja 
                                                                            CONSECUTIVO = caja.consecutivo,//identificador de la caja
                                                                            DENOMINACION = rowS.DENOMINACION,//denominacion
                                                                            FECHA_TRANSACCION = DateTime.Now,// fecha de la transaccion
                                                                            CANTIDAD = rowS.CANTIDAD,//cantidad del detalle
                                                                            FECHA_CREACION = DateTime.Now,//fecha de la creacion del detalle
                                                                            USUARIO_CREACION = User.Identity.GetUserName(),
                                                                            RECIBIDA = rowS.RECIBIDA,//cantidad de monedas recibidas
                                                                            ENTREGADA = rowS.ENTREGADA, //cantidad de monedas entregadas
                                                                        };
                                                                        cre.DENOMINACION_CAJA.Add(dc);
                                                                        cre.SaveChanges();
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // busca el tipo de fondo
                                                        TIPO_FONDO tp = db.TIPO_FONDO.Find(fondo);
                                                        // Unlike branches 1 and 2, the fund is updated for
                                                        // every accepted form of payment, not only "E". With
                                                        // actual 2000, restante 8000 and monto_cordoba 1500
                                                        // it stores SALDO_ACTUAL 500 and SALDO_RESTANTE
                                                        // 9500, the same total that montoRE compared with
                                                        // the ceiling. The save goes through db.
                                                        tp.SALDO_ACTUAL = actual - caja.monto_cordoba;
                                                        tp.SALDO_RESTANTE = restante + caja.monto_cordoba;
                                                        db.Entry(tp).State = EntityState.Modified;
                                                        db.SaveChanges();
                                                        dato2 = caja.transaccion;

                                                        // Error becomes true only after the cre saves and
                                                        // the fund save succeeded; Commit then makes the cre
                                                        // part permanent.
                                                        Error = true;
                                                        dbtran.Commit();
                                                    }
                                                    catch (DbEntityValidationException e)
                                                    {
                                                        // A validation error from the CAJA insert, a
                                                        // denomination row or the fund save through db lands
                                                        // here; the cre writes are rolled back and the
                                                        // messages returned.
                                                        dbtran.Rollback();
                                                        foreach (var eve in e.EntityValidationErrors)
                                                        {
                                                            var entity = eve.Entry;
                                                            var entityErrorMessage = entity.Entity.GetType().Name;
                                                            foreach (var ve in eve.ValidationErrors)
                                                            {
                                                                string errorMessage = string.Format("Error '{0}' occurred in {1} at {2}",
                                                                                         ve.ErrorMessage, entityErrorMessage, ve.PropertyName);
                                                                ErrorDescripcion += errorMessage;
                                                            }
                                                        }
                                                        Error = false;
                                                        return new JsonResult
                                                        {
                                                            Data = new { Error, ErrorDescripcion, LoteDiario, SolicitudTraccionCaja, dato, dato2, caja.consecutivo }
                                                        };
                                                    }
                                                }
                                            }
                                            catch (DbEntityValidationException e)
                                            {
                                                foreach (var eve in e.EntityValidationErrors)
                                                {
                                                    var entity = eve.Entry;
                                                    var entityErrorMessage = entity.Entity.GetType().Name;
                                                    foreach (var ve in eve.ValidationErrors)
                                                    {
                                                        string errorMessage = string.Format("Error '{0}' occurred in {1} at {2}",
                                                                                 ve.ErrorMessage, entityErrorMessage, ve.PropertyName);
                                                        ErrorDescripcion += errorMessage;
                                                    }
                                                }
                                                Error = false;
                                                return new JsonResult
                                                {
                                                    Data = new { Error, ErrorDescripcion, LoteDiario, SolicitudTraccionCaja, dato, dato2, caja.consecutivo }
                                                };
                                            }
                                        }
                                    }
                                }
                            }
                            //HACIENDO PAGO DE AYUDA
                            else if (caja.transaccion == (int)EnumTransaccionCaja.PTA_FUNERAL)
                            {
                                // Funeral aid payment. montoAyuda receives the sum of the unpaid
                                // aid amounts found for this member, occurrence and period, and
                                // becomes the amount of the single CAJA_DETALLE row.
                                decimal montoAyuda = 0;
                                // Only "AA" is refused for funeral aid.
                                if (caja.FormaPago == "AA")
                                {
                                    Error = false;
                                    ErrorDescripcion = "Esta forma de pago no aplica para esta transacción";
                                }
                                else
                                {
                                    // se llama a la funcion solicitud logic para que busque el periodo
                                    periodo = LogicaNegocio.SolicitudLogic.PeriodoSistemaUno(socio.TIPO_PAGO, caja.periodesc_funeral);
                                    // The aid has its own period: PeriodoSistemaUno receives the
                                    // member's TIPO_PAGO and caja.periodesc_funeral and returns
                                    // the period ID used below. An empty result stops with "El
                                    // Periodo no existe", separately from periodo_caja, which only
                                    // had to be open for the request to get here.
                                    if (string.IsNullOrEmpty(periodo))
                                    {
                                        ErrorDescripcion = "El Periodo no existe";
                                        Error = false;
                                    }
                                    else
                                    {
                                        //busca el estado del periodo
                                        var estado_funeral = db.PERIODO.Where(x => x.ID == periodo && x.TIPO_PAGO == socio.TIPO_PAGO).Select(p => p.ESTADO).FirstOrDefault();
                                        //en caso de que el periodo este abierto
                                        if (estado_funeral == "A")
                                        {
                                            int validacion_socio = Convert.ToInt32(caja.socio_ocurrencia);
                                            // Collects MONTO of the aid rows still marked PAGADO
                                            // "N" for this period, member and occurrence. The list
                                            // may be empty, which gives an amount of 0 below
                                            // instead of a refusal.
                                            List<decimal> montos_ayuda = db.AYUDA_FUNERAL_DET.Where(c => c.PAGADO == "N"
                                            && c.PERIODO == periodo && c.SOCIO_OCURRENCIA == caja.socio_ocurrencia
                                            && c.SOCIO == caja.socio).Select(c => c.MONTO).ToList();

                                            //COMPARANDO PORCENTAJE DEL FONDO
                                            if (porcentaje >= 60.0m)
                                            {
                                                Error = false;
                                                ErrorDescripcion = "El fondo para esta transacción ya agoto su 60%, favor proceda a realizar un reembolso para continuar";
                                            }
                                            if (porcentaje >= 100.0m)
                                            {
                                                Error = false;
                                                ErrorDescripcion = "El fondo para esta transacción ya se agoto, favor proceda a realizar un reembolso para continuar";
                                            }
                                            else if (porcentaje < 60.0m)
                                            {


                                                //guarda el registro
                                                using (QuadeVanEntities cre = new QuadeVanEntities())
                                                {
                                                    // Built only when porcentaje is under 60, with the
                                                    // same CAJA fields as the other branches.
                                                    var cajas = new CAJA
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
                                                        USUARIO_CREACION = this.User.Identity.GetUserName(),
                                                        FECHA_CREACION = DateTime.Now,
                                                        FECHA_TRANSACCION = DateTime.Now,
                                                        TIPO = "D",
                                                    };
                                                    cre.CAJA.Add(cajas);

                                                    // Unlike branches 1 to 3, the fund balances are also
                                                    // saved through cre here, so the CAJA row, sequence
                                                    // step, denominations, fund change and CAJA_DETALLE
                                                    // row are all undone together by a rollback; only
                                                    // the aid row update goes through db.
                                                    using (var dbtran = cre.Database.BeginTransaction())
                                                    {

                                                        try
                                                        {
                                                            cre.SaveChanges();
                                                            LoteDiario = cajas.ID;
                                                            SolicitudTraccionCaja = cajas.ID;

                                                            // Same ProximoCodigo sequence step as branches 1 and
                                                            // 2, saved inside this transaction.
                                                            var proxc = LogicaNegocio.SolicitudLogic.ProximoCodigo(caja.ID, caja.ID.Length + 1);
                                                            var codigo = cre.CONSECUTIVOS.Where(p => p.CONSECUTIVO == caja.consecutivo).FirstOrDefault();

                                                            //SE HACE UN UPDATE A LA TABLA CONSECUTIVOS PARA ACTUALIZAR EL ULTIMO VALOR
                                                            cre.Entry(codigo).State = EntityState.Modified;
                                                            codigo.ULTIMO_VALOR = proxc;
                                                            cre.SaveChanges();

                                                            // si es al credito actualiza el monto total
                                                            if (caja.FormaPago == "E")
                                                            {
                                                                //En caso de que se de Entrada o Entrega
                                                                //antes de realizar el cálculo hay que guardar las denominaciones para cálculos

                                                                if (caja.Denominaciones_Entregadas != null)
                                                                {
                                                                    // Delivered denominations, filtered and saved row by
                                                                    // row as in the other branches.
                                                                    foreach (var rowS in caja.Denominaciones_Entregadas)
                                                                    {

                                                                        //asegurandonos que no hay una linea vacia
                                                                        if (!string.IsNullOrEmpty(rowS.CANTIDAD.ToString()) && rowS.CANTIDAD > 0)
                                                                        {
                                                                            //insertando registro a tabla detalle de caja
                                                                            var dc = new DENOMINACION_CAJA
                                                                            {
                                                                                TRANSACCION_CAJA = caja.transaccion,//tipo de transaccion
                                                                                ID_CAJA = cajas.ID,//id caja 
                                                                                CONSECUTIVO = caja.consecutivo,//identificador de la caja
                                                                                DENOMINACION = rowS.DENOMINACION,//denominacion
                                                                                FECHA_TRANSACCION = DateTime.Now,// fecha de la transaccion
                                                                                CANTIDAD = rowS.CANTIDAD,//cantidad del detalle
                                                                                FECHA_CREACION = DateTime.Now,//fecha de la creacion del detalle
                                                                                USUARIO_CREACION = User.Identity.GetUserName(),
                                                                                RECIBIDA = rowS.RECIBIDA,//cantidad de monedas recibidas
                                                                                ENTREGADA = rowS.ENTREGADA, //cantidad de monedas entregadas
                                                                            };
                                                                            cre.DENOMINACION_CAJA.Add(dc);
                                                                            cre.SaveChanges();

                                                                        }

                                                                    }
                                                                }
                                                                if (caja.Denominaciones_Recibidas != null)
                                                                {
                                                                    foreach (var rowS in caja.Denominaciones_Recibidas)
                                                                    {

                                                                        //asegurandonos que no hay una linea vacia
                                                                        if (!string.IsNullOrEmpty(rowS.CANTIDAD.ToString()) && rowS.CANTIDAD > 0)
                                                                        {
                                                                            //insertando registro a tabla detalle de caja
                                                                            var dc = new DENOMINACION_CAJA
                                                                            {
                                                                                TRANSACCION_CAJA = caja.transaccion,//tipo de transaccion
                                                                                ID_CAJA = cajas.ID,//id caja 
                                                                                CONSECUTIVO = caja.consecutivo,//identificador de la caja
                                                                                DENOMINACION = rowS.DENOMINACION,//denominacion
                                                                                FECHA_TRANSACCION = DateTime.Now,// fecha de la transaccion
                                                                                CANTIDAD = rowS.CANTIDAD,//cantidad del detalle
                                                                                FECHA_CREACION = DateTime.Now,//fecha de la creacion del detalle
                                                                                USUARIO_CREACION = User.Identity.GetUserName(),
                                                                                RECIBIDA = rowS.RECIBIDA,//cantidad de monedas recibidas
                                                                                ENTREGADA = rowS.ENTREGADA, //cantidad de monedas entregadas
                                                                            };
                                                                            cre.DENOMINACION_CAJA.Add(dc);
                                                                            cre.SaveChanges();

                                                                        }

                                                                    }
                                                                }

                                                                //Buscando el tipo de fondo
                                                                TIPO_FONDO tp = cre.TIPO_FONDO.Find(fondo);
                                                                // Funeral aid adds monto_cordoba to SALDO_ACTUAL and
                                                                // subtracts it from SALDO_RESTANTE, only for
                                                                // FormaPago "E": actual 3000, restante 7000 and 1200
                                                                // paid store 4200 and 5800.
                                                                tp.SALDO_ACTUAL = actual + caja.monto_cordoba;
                                                                tp.SALDO_RESTANTE = restante - caja.monto_cordoba;
                                                                cre.Entry(tp).State = EntityState.Modified;
                                                                cre.SaveChanges();
                                                                dato2 = caja.transaccion;

                                                                dato2 = caja.transaccion;
                                                            }


                                                            if (montos_ayuda.Count > 0)
                                                            {
                                                                // Sum of the pending aid amounts: rows of 150 and
                                                                // 250 give 400; an empty list gives 0 and the detail
                                                                // row is still written with that amount.
                                                                montoAyuda = montos_ayuda.Sum();
                                                            }
                                                            else
                                                            {
                                                                montoAyuda = 0;
                                                            }

                                                            // One detail row per funeral payment, with
                                                            // TRANSACCION_CAJA 0, CUOTA 1, no interest or
                                                            // balance and the aid period, linked by ID_CAJA and
                                                            // CONSECUTIVO to the receipt just saved.
                                                            var cad = new CAJA_DETALLE()
                                                            {
                                                                ID_CAJA = cajas.ID,
                                                                CONSECUTIVO = caja.consecutivo,
                                                                TRANSACCION_CAJA = 0,
                                                                CUOTA = 1,
                                                                CANTIDAD = montoAyuda,
                                                                INTERES = 0.00M,
                                                                SALDO_ACTUAL = 0.00M,
                                                                PERIODO = periodo
                                                            };
                                                            cre.CAJA_DETALLE.Add(cad);
                                                            cre.SaveChanges();
                                                            // The aid row to mark is fetched through db by
                                                            // period, occurrence and member, and only the first
                                                            // match is used.
                                                            var df = db.AYUDA_FUNERAL_DET.Where(a => a.PERIODO == periodo && a.SOCIO_OCURRENCIA == caja.socio_ocurrencia && a.SOCIO == caja.socio).FirstOrDefault();
                                                            // With no such row the transaction is rolled back,
                                                            // so everything saved through cre in this branch is
                                                            // undone, and the response returns at once with
                                                            // Error false and the message below.
                                                            if (df == null)
                                                            {
                                                                dbtran.Rollback();
                                                                Error = false;
                                                                ErrorDescripcion = "No hay ayuda funeral que recibir.";
                                                                return new JsonResult
                                                                {
                                                                    Data = new { Error, ErrorDescripcion, LoteDiario, SolicitudTraccionCaja, dato, dato2, caja.consecutivo }
                                                                };
                                                            }

                                                            // The matched aid row is marked paid with the
                                                            // current time and user and linked to the receipt by
                                                            // ROC and CONSECUTIVO; db.SaveChanges stores it
                                                            // before Commit, outside the cre transaction.
                                                            df.PAGADO = "S";
                                                            df.FECHA_PAGO = DateTime.Now;
                                                            df.USUARIO_PAGO = User.Identity.GetUserName();
                                                            df.ROC = SolicitudTraccionCaja;
                                                            df.CONSECUTIVO = caja.consecutivo;

                                                            db.Entry(df).State = EntityState.Modified;
                                                            db.SaveChanges();

                                                            Error = true;
                                                            // Commit makes the cre writes permanent once the aid
                                                            // row has been marked.
                                                            dbtran.Commit();
                                                        }
                                                        catch (DbEntityValidationException e)
                                                        {
                                                            dbtran.Rollback();
                                                            foreach (var eve in e.EntityValidationErrors)
                                                            {
                                                                var entity = eve.Entry;
                                                                var entityErrorMessage = entity.Entity.GetType().Name;
                                                                foreach (var ve in eve.ValidationErrors)
                                                                {
                                                                    string errorMessage = string.Format("Error '{0}' occurred in {1} at {2}",
                                                                                             ve.ErrorMessage, entityErrorMessage, ve.PropertyName);
                                                                    ErrorDescripcion += errorMessage;
                                                                }
                                                            }
                                                            Error = false;
                                                            return new JsonResult
                                                            {
                                                                Data = new { Error, ErrorDescripcion, LoteDiario, SolicitudTraccionCaja, dato, dato2, caja.consecutivo }
                                                            };
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Reached when the aid period exists but its PERIODO
                                            // row for the member's payment type is not "A".
                                            ErrorDescripcion = "El Periodo de la ayuda funeral esta cerrado";
                                            Error = false;
                                        }
                                    }
                                }
                            }
                            //HACIENDO PAGOS DE PRESTAMOS 
                            //Error es en caso que haya una excepcion en el codigo 
                            //Error descripcion es si hay una validacion de en la base de datos
                            //si no hay ninguno de estos casos se procede a realizar la creacion de la caja con su detalle 
                            //si  hay errores se realizara un Rollback
                            else if (caja.transaccion == (int)EnumTransaccionCaja.PTA_CAJA)
                            {
                                // Loan installment payment. cant_cuotas tells how many of the
                                // oldest unpaid installments, ordered by ID, are paid;
                                // Convert.ToInt32 turns null into 0, which selects no installments
                                // and saves a receipt without detail rows.
                                int CANTIDAD_CUOTAS = Convert.ToInt32(caja.cant_cuotas);
                                string ID_CAJA = "";
                                // Largest amount savings may cover, 25% of Ahorro; it is computed
                                // only on the "AA" path and quoted in that path's refusal message.
                                double maximoAplicar = 0;

                                // Loan ID as int for the PRESTAMO_DETALLE queries and the final
                                // PRESTAMO update; the loan payment-type lookup uses caja.prestamo
                                // directly.
                                int prest = Convert.ToInt32(caja.prestamo);

                                //DAME TODAS LAS CUOTAS QUE NO SE HAY PAGADO
                                var cuotas = db.PRESTAMO_DETALLE.Where(c => c.PAGADA == "N" && c.PRESTAMO == prest)
                                   .Select(c => new { c.ID, c.CUOTA, c.CANT_CUOTA, c.AMORTIZACION, c.INTERES, SALDO = c.SALDO_PRINCIPAL })
                                   .OrderBy(x => x.ID).Take(CANTIDAD_CUOTAS).ToList();

                                //DAME TODAS LAS CUOTAS QUE SE HAN PAGADO 
                                var cuotas_pagadas = db.PRESTAMO_DETALLE.Where(c => c.PAGADA == "S" && c.PRESTAMO == prest)
                                   .Select(c => new { c.ID, c.CUOTA, c.CANT_CUOTA, c.AMORTIZACION, c.INTERES }).ToList();

                                //DAME LOS DIAS DE PAGO DEL SOCIO 
                                var dias_pago = db.PERSONA.Where(t => t.ID == caja.socio).Select(t => t.TIPO_PAGO1.DIAS).FirstOrDefault();
                                //DAME EL TIPO DE PERIODOS DE PAGO DEL PRESTAMO 
                                var tipo_pago_prestamo = db.PRESTAMO.Where(p => p.ID == caja.prestamo).Select(p => p.TIPO_PAGO).FirstOrDefault();
                                //DAME LOS DIAS DEL PERIODO DE PAGO
                                var dias_pago_prestamo = db.TIPO_PAGO.Where(t => t.ID == tipo_pago_prestamo).Select(t => t.DIAS).FirstOrDefault();
                                //DIVIDE 365 ENTRE LOS DIAS DE PAGO DEL CLIENTE 
                                var pagosAnio = 365 / Convert.ToInt32(dias_pago);

                                // pagosAnio, computed just above, counts the member's payment
                                // periods in a year by integer division of 365 by the member's
                                // TIPO_PAGO DIAS: 15 gives 24, 30 gives 12, 7 gives 52. DIAS must
                                // be non-zero, since null converts to 0 and either makes the
                                // division throw. guardar decides whether anything below is
                                // written.
                                var guardar = true;
                                // info holds the selected unpaid installments with the values
                                // needed for the detail rows and the installment updates; ROC
                                // starts at 0 and PERIODO at DBNull.
                                DataTable info = new DataTable();
                                info.Columns.Add("ID", typeof(int));
                                info.Columns.Add("CUOTA", typeof(decimal));
                                info.Columns.Add("AMORTIZACION", typeof(decimal));
                                info.Columns.Add("INTERES", typeof(decimal));
                                info.Columns.Add("SALDO", typeof(decimal));
                                info.Columns.Add("CANT_CUOTA", typeof(int));
                                info.Columns.Add("USUARIO_MODIFICACION", typeof(string));
                                info.Columns.Add("FECHA_MODIFICACION", typeof(DateTime));
                                info.Columns.Add("PAGADA", typeof(string));
                                info.Columns.Add("FECHA_PAGO", typeof(DateTime));
                                info.Columns.Add("USUARIO_PAGO", typeof(string));
                                info.Columns.Add("ROC", typeof(int));
                                info.Columns.Add("TRANSACCION_CAJA", typeof(int));
                                info.Columns.Add("PRESTAMO", typeof(int));
                                info.Columns.Add("PERIODO", typeof(string));

                                // info_aux has the same columns and is filled only when fewer than
                                // pagosAnio installments were already paid, with each row's charge
                                // adjusted by its position in the year.
                                DataTable info_aux = new DataTable();
                                info_aux.Columns.Add("ID", typeof(int));
                                info_aux.Columns.Add("CUOTA", typeof(decimal));
                                info_aux.Columns.Add("AMORTIZACION", typeof(decimal));
                                info_aux.Columns.Add("INTERES", typeof(decimal));
                                info_aux.Columns.Add("SALDO", typeof(decimal));
                                info_aux.Columns.Add("CANT_CUOTA", typeof(int));
                                info_aux.Columns.Add("USUARIO_MODIFICACION", typeof(string));
                                info_aux.Columns.Add("FECHA_MODIFICACION", typeof(DateTime));
                                info_aux.Columns.Add("PAGADA", typeof(string));
                                info_aux.Columns.Add("FECHA_PAGO", typeof(DateTime));
                                info_aux.Columns.Add("USUARIO_PAGO", typeof(string));
                                info_aux.Columns.Add("ROC", typeof(int));
                                info_aux.Columns.Add("TRANSACCION_CAJA", typeof(int));
                                info_aux.Columns.Add("PRESTAMO", typeof(int));
                                info_aux.Columns.Add("PERIODO", typeof(string));


                                // Variables de Aplicación de Ahorros
                                var Ahorro = LogicaNegocio.SolicitudLogic.Ahorros(caja.socio);
                                // Savings figures for the "AA" rule: Ahorro and MontoPrestamo come
                                // from SolicitudLogic for the member, and the member's
                                // CUOTA_AHORRO is added to the loan amount to get MontoDeberiaSer.
                                var montoPrestamo = LogicaNegocio.SolicitudLogic.MontoPrestamo(caja.socio);
                                var Cuota = db.PERSONA.Where(x => x.ID == caja.socio).Select(p => p.CUOTA_AHORRO).FirstOrDefault();
                                var Cantidad = Convert.ToDouble(Cuota);
                                // Worked example: MontoPrestamo 2000 and CUOTA_AHORRO 50 give
                                // 2050; savings of 1800 are refused below, savings of 4000 pass
                                // this test.
                                var MontoDeberiaSer = Convert.ToDouble(montoPrestamo) + Cantidad;

                                // Paying with savings, "AA", is the only restricted form of
                                // payment here; every other value sets guardar true with no
                                // further check.
                                if (caja.FormaPago == "AA")
                                {
                                    int tipopago = db.PERSONA.Where(s => s.ID == caja.socio).Select(s => s.TIPO_PAGO).FirstOrDefault();
                                    // The period is resolved with the loan's payment type, while
                                    // the once-per-period check below filters APLICACION_AHORRO by
                                    // the member's payment type. A null result refuses with "Debe
                                    // aperturar el Periodo.".
                                    periodo = db.spGetPeriodo(DateTime.Now.Date, tipo_pago_prestamo, 1).FirstOrDefault();

                                    if (periodo == null)
                                    {
                                        guardar = false;
                                        Error = false;
                                        ErrorDescripcion = "Debe aperturar el Periodo.";

                                    }
                                    else
                                    {
                                        // Counts earlier savings applications of this member for
                                        // this period and payment type. This same branch writes an
                                        // APLICACION_AHORRO row after each successful "AA"
                                        // payment, so a second one in the same period is refused.
                                        var aplicacionesAhorro = db.APLICACION_AHORRO.Where(a => a.PERIODO.ToString() == periodo && a.TIPO_PAGO == tipopago && a.SOCIO == caja.socio).Select(a => a.ROC).Count();

                                        if (aplicacionesAhorro > 0)
                                        {
                                            guardar = false;
                                            Error = false;
                                            ErrorDescripcion = "El socio ya hizo uso de su derecho de aplicar ahorros a su deudas en este periodo!";
                                        }
                                        else
                                        {

                                            // Savings must reach at least the loan amount plus one
                                            // savings installment before any part of them may be
                                            // applied.
                                            if (MontoDeberiaSer > Convert.ToDouble(Ahorro))
                                            {
                                                guardar = false;
                                                Error = false;
                                                ErrorDescripcion = "El socio no puede aplicar sus ahorros, porque son menores al total de sus deudas.";
                                            }

                                            else
                                            {
                                                // Worked example: savings of 4000 allow at most
                                                // 1000; a monto_dolar of 1200 is refused with "Sus
                                                // ahorros solo pueden cubrir: 1000", while 900 or
                                                // exactly 1000 is accepted.
                                                maximoAplicar = Convert.ToDouble(Ahorro) * 0.25;
                                                if (maximoAplicar < Convert.ToDouble(caja.monto_dolar))
                                                {
                                                    guardar = false;
                                                    Error = false;
                                                    ErrorDescripcion = "Sus ahorros solo pueden cubrir: " + maximoAplicar + ",  sobre el total.";
                                                }
                                                else
                                                {
                                                    guardar = true;
                                                }
                                            }

                                        }
                                    }
                                }
                                else
                                {
                                    guardar = true;
                                }
                                // Nothing below runs when a savings rule refused; otherwise the
                                // receipt, its details and the installment flags are written.
                                if (guardar)
                                {
                                    using (QuadeVanEntities cre = new QuadeVanEntities())
                                    {
                                        // Unlike the other branches, the receipt ID is the stored
                                        // sequence value consecutivo, not caja.ID, even when the
                                        // submitted ID was the larger one.
                                        var cajas = new CAJA
                                        {
                                            ID = consecutivo,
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
                                            USUARIO_CREACION = this.User.Identity.GetUserName(),
                                            FECHA_CREACION = DateTime.Now,
                                            FECHA_TRANSACCION = DateTime.Now,
                                            TIPO = "D",
                                        };


                                        // Copies each selected installment into info with PAGADA
                                        // "N", ROC 0, the current user and time and no period; the
                                        // paid flag is set later, either through info_aux or
                                        // directly in the update loop.
                                        foreach (var rowS in cuotas)
                                        {

                                            //se guardan los datos de las fila en las columnas
                                            info.Rows.Add(rowS.ID, rowS.CUOTA, rowS.AMORTIZACION, rowS.INTERES, rowS.SALDO, rowS.CANT_CUOTA, User.Identity.GetUserName(), DateTime.Now, "N", DateTime.Now, User.Identity.GetUserName(), 0, caja.transaccion, caja.prestamo, System.DBNull.Value);

                                        }

                                        var cajas_de = new List<CAJA_DETALLE>();
                                        // If the member has already paid pagosAnio or more
                                        // installments of this loan, every selected installment is
                                        // charged without interest: CANTIDAD is its AMORTIZACION
                                        // and INTERES is 0. Example: pagosAnio 24 with 30
                                        // installments already paid sends all rows this way.
                                        if (cuotas_pagadas.Count() >= pagosAnio)
                                        {
                                            // PERIODO comes from a DBNull cell, whose ToString()
                                            // is an empty string, so these detail rows carry an
                                            // empty period; CUOTA takes the installment number
                                            // CANT_CUOTA.
                                            cajas_de = info.Rows.Cast<DataRow>().Select(rowS => new CAJA_DETALLE
                                            {
                                                TRANSACCION_CAJA = Convert.ToInt32(rowS["TRANSACCION_CAJA"]),
                                                CUOTA = Convert.ToInt32(rowS["CANT_CUOTA"]),
                                                CANTIDAD = Convert.ToDecimal(rowS["AMORTIZACION"]),
                                                INTERES = 0.00M,
                                                SALDO_ACTUAL = Convert.ToDecimal(rowS["SALDO"]),
                                                PRESTAMO = Convert.ToInt32(rowS["PRESTAMO"]),
                                                PERIODO = rowS["PERIODO"].ToString()

                                            }).ToList();
                                        }
                                        else
                                        {
                                            // Running count that gives each selected installment
                                            // its position among all paid ones. Example with
                                            // pagosAnio 24, 22 already paid and 4 being paid:
                                            // positions 23 and 24 keep their full CUOTA and
                                            // INTERES, positions 25 and 26 are charged only
                                            // AMORTIZACION with INTERES 0.
                                            int cantidad_cuotas_pagadas = cuotas_pagadas.Count();
                                            foreach (DataRow rowS in info.Rows)
                                            {

                                                cantidad_cuotas_pagadas = cantidad_cuotas_pagadas + 1;


                                                // Positions within the first year copy the
                                                // installment unchanged except that PAGADA becomes
                                                // "S".
                                                if (cantidad_cuotas_pagadas <= pagosAnio)
                                                {
                                                    DataRow dr = info_aux.NewRow();
                                                    dr["ID"] = rowS["ID"];
                                                    dr["CUOTA"] = rowS["CUOTA"];
                                                    dr["AMORTIZACION"] = rowS["AMORTIZACION"];
                                                    dr["INTERES"] = rowS["INTERES"];
                                                    dr["CANT_CUOTA"] = rowS["CANT_CUOTA"];
                                                    dr["USUARIO_MODIFICACION"] = rowS["USUARIO_MODIFICACION"];
                                                    dr["FECHA_MODIFICACION"] = rowS["FECHA_MODIFICACION"];
                                                    dr["PAGADA"] = "S";
                                                    dr["FECHA_PAGO"] = rowS["FECHA_PAGO"];
                                                    dr["USUARIO_PAGO"] = rowS["USUARIO_PAGO"];
                                                    dr["ROC"] = rowS["ROC"];
                                                    dr["TRANSACCION_CAJA"] = rowS["TRANSACCION_CAJA"];
                                                    dr["PRESTAMO"] = rowS["PRESTAMO"];
                                                    dr["PERIODO"] = rowS["PERIODO"];
                                                    dr["SALDO"] = rowS["SALDO"];

                                                    info_aux.Rows.Add(dr);
                                                }
                                                else
                                                {
                                                    // Positions past pagosAnio replace the charged CUOTA
                                                    // with the amortization alone and set the interest
                                                    // to 0.
                                                    DataRow dr = info_aux.NewRow();
                                                    dr["ID"] = rowS["ID"];
                                                    dr["CUOTA"] = rowS["AMORTIZACION"];
                                                    dr["AMORTIZACION"] = rowS["AMORTIZACION"];
                                                    dr["INTERES"] = 0;
                                                    dr["CANT_CUOTA"] = rowS["CANT_CUOTA"];
                                                    dr["USUARIO_MODIFICACION"] = rowS["USUARIO_MODIFICACION"];
                                                    dr["FECHA_MODIFICACION"] = rowS["FECHA_MODIFICACION"];
                                                    dr["PAGADA"] = "S";
                                                    dr["FECHA_PAGO"] = rowS["FECHA_PAGO"];
                                                    dr["USUARIO_PAGO"] = rowS["USUARIO_PAGO"];
                                                    dr["ROC"] = rowS["ROC"];
                                                    dr["TRANSACCION_CAJA"] = rowS["TRANSACCION_CAJA"];
                                                    dr["PRESTAMO"] = rowS["PRESTAMO"];
                                                    dr["PERIODO"] = rowS["PERIODO"];
                                                    dr["SALDO"] = rowS["SALDO"];
                                                    info_aux.Rows.Add(dr);
                                                }
                                            }
                                            // Detail rows take CANTIDAD from the possibly adjusted
                                            // CUOTA and INTERES from the adjusted INTERES, so the
                                            // receipt shows what was charged for each installment.
                                            cajas_de = info_aux.Rows.Cast<DataRow>().Select(rowS => new CAJA_DETALLE
                                            {
                                                TRANSACCION_CAJA = Convert.ToInt32(rowS["TRANSACCION_CAJA"]),
                                                CUOTA = Convert.ToInt32(rowS["CANT_CUOTA"]),
                                                CANTIDAD = Convert.ToDecimal(rowS["CUOTA"]),
                                                INTERES = Convert.ToDecimal(rowS["INTERES"]),
                                                SALDO_ACTUAL = Convert.ToDecimal(rowS["SALDO"]),
                                                PRESTAMO = Convert.ToInt32(rowS["PRESTAMO"]),
                                                PERIODO = rowS["PERIODO"].ToString()

                                            }).ToList();
                                        }

                                        // Inserta a la Caja
                                        cre.CAJA.Add(cajas);
                                        // The receipt ID and sequence code are copied onto every
                                        // detail row before saving, tying each one to its CAJA
                                        // row.
                                        cajas_de.ForEach(d => { d.ID_CAJA = cajas.ID; d.CONSECUTIVO = caja.consecutivo; });
                                        cre.CAJA_DETALLE.AddRange(cajas_de);
                                        // One SaveChanges inserts the CAJA row and all its
                                        // details; EF runs a single SaveChanges in its own
                                        // transaction, so they are inserted together. This branch
                                        // opens no explicit transaction and catches no exception
                                        // here.
                                        cre.SaveChanges();
                                        // The sequence is advanced by ActualizarConsecutivo after
                                        // the insert, with the receipt ID, "CAJA", the transaction
                                        // type and caja.consecutivo.
                                        LogicaNegocio.SolicitudLogic.ActualizarConsecutivo(cajas.ID, "CAJA", caja.transaccion, caja.consecutivo);
                                        ID_CAJA = cajas.ID;
                                        dato2 = caja.transaccion;
                                        LoteDiario = cajas.ID;
                                        SolicitudTraccionCaja = cajas.ID;
                                        // For a savings payment the amount is booked as a savings
                                        // transaction "S" of monto_dolar in currency 1 and
                                        // subtracted from the AHORRO balance; an APLICACION_AHORRO
                                        // row then records the use for the period checked above.
                                        if (caja.FormaPago == "AA")
                                        {// paga a peticion del cliente en la caja atraves de aplicacion de ahorros
                                         // en la tabla ahorro se hara un retiro por lo cual se ponga egreso neagtivo
                                            var obtener_id_ahorro = db.AHORRO.Where(a => a.SOCIO == caja.socio).Select(a => a.ID).FirstOrDefault();
                                            var aplica_ahorro = new AHORRO_DETALLE
                                            {
                                                AHORRO = obtener_id_ahorro,
                                                TRANSACCION = "S",
                                                MONTO = caja.monto_dolar,
                                                MONEDA = 1,// por defecto a dolares
                                                FECHA_TRANSACCION = DateTime.Now,//fecha de hoy
                                                EXTRAORDINARIO = false,//deposito no extraordinario
                                                USUARIO_TRANSACCION = User.Identity.GetUserName(),//usuario que hizo la transaccion
                                                ROC = cajas.ID,//referencia extreno
                                                CONSECUTIVO = caja.consecutivo,
                                                TRANSACCION_CAJA = caja.transaccion,
                                                PERIODO = periodo,//periodo actual
                                                TIPO_PAGO = socio.TIPO_PAGO, //Tipo de pago del Socio
                                                CONCEPTO = "Aplicación de Ahorro para pago de Prestamo"
                                            };
                                            cre.AHORRO_DETALLE.Add(aplica_ahorro);
                                            // Find loads the member's AHORRO into cre and the
                                            // subtraction is saved with the savings detail: a
                                            // balance of 4000 less 900 becomes 3100.
                                            cre.AHORRO.Find(obtener_id_ahorro).SALDO_ACTUAL -= caja.monto_dolar;
                                            cre.SaveChanges();

                                            // This row is what the count near the top of the
                                            // branch finds, blocking a second savings payment in
                                            // the same period and payment type.
                                            var aplicacion_ahorro = new APLICACION_AHORRO()
                                            {
                                                PERIODO = periodo,
                                                SOCIO = Convert.ToInt32(caja.socio),
                                                TIPO_PAGO = socio.TIPO_PAGO,
                                                ROC = cajas.ID,
                                            };
                                            cre.APLICACION_AHORRO.Add(aplicacion_ahorro);
                                            cre.SaveChanges();
                                        }
                                        // Error turns true once cre has saved; the installment
                                        // updates that follow run through db after cre is
                                        // disposed.
                                        Error = true;
                                    }

                                    // Uses the paid count read before this payment, so the same
                                    // case is chosen as when the detail rows were built; each
                                    // installment is then saved through db with its own
                                    // SaveChanges.
                                    if (cuotas_pagadas.Count() >= pagosAnio)
                                    {
                                        //actualiza registros en la base de datos de la tabla detalle de la tabla prestamo
                                        foreach (DataRow rowS in info.Rows)
                                        {
                                            //se busca la cuota para actualizarla 
                                            var mm = db.PRESTAMO_DETALLE.Find(Convert.ToInt32(rowS["ID"]));
                                            mm.USUARIO_MODIFICACION = rowS["USUARIO_MODIFICACION"].ToString();
                                            mm.FECHA_MODIFICACION = Convert.ToDateTime(rowS["FECHA_MODIFICACION"]);
                                            mm.PAGADA = "S";
                                            mm.FECHA_PAGO = Convert.ToDateTime(rowS["FECHA_PAGO"]);
                                            mm.USUARIO_PAGO = rowS["USUARIO_PAGO"].ToString();
                                            // Each installment points to the receipt by ROC and
                                            // has APLICA_INTERES cleared, since in this case every
                                            // installment was charged without interest.
                                            mm.ROC = ID_CAJA;
                                            mm.APLICA_INTERES = false;
                                            db.Entry(mm).State = EntityState.Modified;
                                            db.SaveChanges();
                                        }
                                    }
                                    else
                                    {
                                        // Uses info_aux, whose rows all carry PAGADA "S", so every
                                        // selected installment ends up paid.
                                        foreach (DataRow rowS in info_aux.Rows)
                                        {
                                            //se busca la cuota para actualizarla
                                            var mm = db.PRESTAMO_DETALLE.Find(Convert.ToInt32(rowS["ID"]));

                                            // This test compares the installment's own CANT_CUOTA
                                            // with pagosAnio; only numbers above pagosAnio also
                                            // get APLICA_INTERES false. Example with pagosAnio 24:
                                            // installment 25 is cleared, installment 10 keeps its
                                            // flag.
                                            if (Convert.ToInt32(rowS["CANT_CUOTA"]) <= pagosAnio)
                                            {
                                                mm.USUARIO_MODIFICACION = rowS["USUARIO_MODIFICACION"].ToString();
                                                mm.FECHA_MODIFICACION = Convert.ToDateTime(rowS["FECHA_MODIFICACION"]);
                                                mm.PAGADA = rowS["PAGADA"].ToString();
                                                mm.FECHA_PAGO = Convert.ToDateTime(rowS["FECHA_PAGO"]);
                                                mm.USUARIO_PAGO = rowS["USUARIO_PAGO"].ToString();
                                                mm.ROC = ID_CAJA;
                                            }
                                            else
                                            {
                                                mm.USUARIO_MODIFICACION = rowS["USUARIO_MODIFICACION"].ToString();
                                                mm.FECHA_MODIFICACION = Convert.ToDateTime(rowS["FECHA_MODIFICACION"]);
                                                mm.PAGADA = rowS["PAGADA"].ToString();
                                                mm.FECHA_PAGO = Convert.ToDateTime(rowS["FECHA_PAGO"]);
                                                mm.USUARIO_PAGO = rowS["USUARIO_PAGO"].ToString();
                                                mm.ROC = ID_CAJA;
                                                mm.APLICA_INTERES = false;
                                            }


                                            // Saved one installment at a time, so an exception
                                            // part way leaves the earlier installments already
                                            // marked paid.
                                            db.Entry(mm).State = EntityState.Modified;
                                            db.SaveChanges();
                                        }
                                    }



                                    //BUSCANDO LA CANTIDAD DE CUOTAS
                                    var countp = db.PRESTAMO_DETALLE.Where(c => c.PAGADA == "N" && c.PRESTAMO == prest)
                                    .Select(c => new { c.ID, c.CUOTA, c.CANT_CUOTA }).ToList();
                                    //si las cuotas que faltan por pagar son cero quiere decir que la persona ya pago todo
                                    if (countp.Count() == 0)
                                    {
                                        //si el contador es cero se hace update a tabla prestamo cambiando el estado a PAGADO
                                        var cancelado = db.PRESTAMO.Find(prest);
                                        // Once no installment of the loan is left with PAGADA "N",
                                        // the PRESTAMO row gets ESTADO 7 with the current user and
                                        // time.
                                        cancelado.USUARIO_MODIFICACION = User.Identity.GetUserName();
                                        cancelado.FECHA_MODIFICACION = DateTime.Now;
                                        cancelado.ESTADO = 7;
                                        db.Entry(cancelado).State = EntityState.Modified;
                                        db.SaveChanges();
                                    }
                                }

                            }
                            //DEPOSITO DE AHORROS 
                            else if (caja.transaccion == (int)EnumTransaccionCaja.DEPOSITO_AHORRO)
                            {
                                // Savings deposit: both "AA" and "E" are refused, so no
                                // denominations are recorded for it and the fund balances are not
                                // touched.
                                if (caja.FormaPago == "AA")
                                {
                                    Error = false;
                                    ErrorDescripcion = "Esta foRma de pago no aplica para esta transacción";

                                }
                                else if (caja.FormaPago == "E")
                                {
                                    Error = false;
                                    ErrorDescripcion = "Esta forma de pago no aplica para esta transacción";
                                }
                                else
                                {
                                    //guarda el registro
                                    using (QuadeVanEntities cre = new QuadeVanEntities())
                                    {
                                        // Receipt row built with the same fields as in the other
                                        // branches.
                                        var cajas = new CAJA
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
                                            USUARIO_CREACION = this.User.Identity.GetUserName(),
                                            FECHA_CREACION = DateTime.Now,
                                            FECHA_TRANSACCION = DateTime.Now,
                                            TIPO = "D",
                                        };
                                        cre.CAJA.Add(cajas);
                                        // The CAJA insert, the sequence step, the savings detail
                                        // and the new savings balance all run through cre inside
                                        // this transaction, so a validation error rolls all of
                                        // them back.
                                        using (var dbtran = cre.Database.BeginTransaction())
                                        {

                                            try
                                            {

                                                cre.SaveChanges();
                                                // dato2 and the receipt IDs are set right after the
                                                // CAJA insert, before the sequence and savings
                                                // writes.
                                                dato2 = caja.transaccion;
                                                LoteDiario = cajas.ID;
                                                SolicitudTraccionCaja = cajas.ID;

                                                // Same ProximoCodigo sequence step as branches 1 and
                                                // 2.
                                                var proxc = LogicaNegocio.SolicitudLogic.ProximoCodigo(caja.ID, caja.ID.Length + 1);
                                                var codigo = cre.CONSECUTIVOS.Where(p => p.CONSECUTIVO == caja.consecutivo).FirstOrDefault();

                                                //SE HACE UN UPDATE A LA TABLA CONSECUTIVOS PARA ACTUALIZAR EL ULTIMO VALOR
                                                cre.Entry(codigo).State = EntityState.Modified;
                                                codigo.ULTIMO_VALOR = proxc;
                                                cre.SaveChanges();

                                                // SE OBTIENE EL AHORRO 
                                                var ahorro_id = db.AHORRO.Where(a => a.SOCIO == caja.socio).FirstOrDefault();
                                                // The member's AHORRO is read through db and must
                                                // exist, since its ID is used without a null check.
                                                // The detail records transaction "E" of monto_dolar
                                                // in currency 1 for periodo_caja, the period found
                                                // at the start of the request.
                                                var ahorro_detalle = new AHORRO_DETALLE()
                                                {
                                                    AHORRO = ahorro_id.ID,
                                                    TRANSACCION = "E",
                                                    MONTO = caja.monto_dolar,
                                                    MONEDA = 1,// por defecto a dolares
                                                    FECHA_TRANSACCION = DateTime.Now,//fecha de hoy
                                                    EXTRAORDINARIO = false,//deposito no extraordinario
                                                    USUARIO_TRANSACCION = User.Identity.GetUserName(),//usuario que hizo la transaccion
                                                    ROC = cajas.ID,//referencia extreno
                                                    CONSECUTIVO = caja.consecutivo,
                                                    TRANSACCION_CAJA = caja.transaccion,
                                                    PERIODO = periodo_caja,//periodo actual
                                                    TIPO_PAGO = socio.TIPO_PAGO, //Tipo de pago del Socio
                                                    CONCEPTO = "Deposito de Ahorro"
                                                };

                                                //inserta un registro en el detalle de ahorro
                                                cre.AHORRO_DETALLE.Add(ahorro_detalle);
                                                // Saved inside the cre transaction, before the
                                                // balance changes.
                                                cre.SaveChanges();

                                                //Aqui se hara la sumatoria
                                                var sal = ahorro_id.SALDO_ACTUAL + caja.monto_dolar;

                                                //buscar el id del ahorro 
                                                var capitalizacion = cre.AHORRO.Where(p => p.ID == ahorro_id.ID).FirstOrDefault();
                                                // The new balance is the one read through db plus
                                                // the deposit, written onto the same AHORRO row
                                                // loaded through cre: 1200 plus a 300 deposit stores
                                                // 1500.
                                                cre.Entry(capitalizacion).State = EntityState.Modified;
                                                capitalizacion.SALDO_ACTUAL = sal;
                                                cre.SaveChanges();
                                                // Success only after the receipt, the sequence step,
                                                // the savings detail and the new balance have all
                                                // been saved in the transaction.
                                                Error = true;
                                                dbtran.Commit();
                                            }
                                            catch (DbEntityValidationException e)
                                            {
                                                // Rollback and early return as in the other
                                                // branches; the savings balance change is undone
                                                // with the rest because it went through cre.
                                                dbtran.Rollback();
                                                foreach (var eve in e.EntityValidationErrors)
                                                {
                                                    var entity = eve.Entry;
                                                    var entityErrorMessage = entity.Entity.GetType().Name;
                                                    foreach (var ve in eve.ValidationErrors)
                                                    {
                                                        string errorMessage = string.Format("Error '{0}' occurred in {1} at {2}",
                                                                                 ve.ErrorMessage, entityErrorMessage, ve.PropertyName);
                                                        ErrorDescripcion += errorMessage;
                                                    }
                                                }
                                                Error = false;
                                                return new JsonResult
                                                {
                                                    Data = new { Error, ErrorDescripcion, LoteDiario, SolicitudTraccionCaja, dato, dato2, caja.consecutivo }
                                                };
                                            }
                                        }
                                    }

                                }
                            }
                            //PAGO DE APORTACIONES 
                            //Error es en caso que haya una excepcion en el codigo 
                            //Error descripcion es si hay una validacion de en la base de datos
                            //si no hay ninguno de estos casos se procede a realizar la creacion de la caja con su detalle 
                            //si  hay errores se realizara un Rollback
                            else if (caja.transaccion == (int)EnumTransaccionCaja.APORTACION)
                            {
                                // Contribution payment. guardar starts false and becomes true only
                                // when a period is found; info collects the selected contribution
                                // installments.
                                var guardar = false;
                                DataRow linea = null;
                                DataTable info = new DataTable();
                                info.Columns.Add("ID", typeof(int));
                                info.Columns.Add("CUOTA", typeof(decimal));
                                info.Columns.Add("MONTO", typeof(decimal));
                                info.Columns.Add("INTERES", typeof(decimal));
                                info.Columns.Add("PERIODO", typeof(string));
                                info.Columns.Add("PAGADO", typeof(string));
                                info.Columns.Add("FECHA_PAGO", typeof(DateTime));
                                info.Columns.Add("USUARIO_PAGO", typeof(string));
                                info.Columns.Add("ROC", typeof(int));
                                info.Columns.Add("TRANSACCION_CAJA", typeof(int));
                                info.Columns.Add("APORTACION", typeof(int));
                                info.Columns.Add("ANIO", typeof(int));
                                // Only "AA" is refused; no denominations and no fund changes are
                                // recorded in this branch.
                                if (caja.FormaPago == "AA")
                                {
                                    Error = false;
                                    ErrorDescripcion = "Esta forma de pago no aplica para esta transaccion";

                                }
                                else
                                {
                                    int tipopago = db.PERSONA.Where(p => p.ID == caja.socio).Select(p => p.TIPO_PAGO).FirstOrDefault();
                                    // The period comes from spGetPeriodo with today's date without
                                    // time and the member's payment type; a null result refuses
                                    // with "Debe aperturar el Periodo.".
                                    periodo = db.spGetPeriodo(DateTime.Now.Date, tipopago, 1).FirstOrDefault();

                                    // apor selects the contribution and cuotas_aportacion how many
                                    // of its oldest unpaid installments, ordered by ID, are paid;
                                    // null converts to 0 and selects none.
                                    int apor = Convert.ToInt32(caja.aportacion);
                                    int cuotas_aportacion = Convert.ToInt32(caja.cant_cuotas_aportacion);

                                    //se hace la validacion del numero de cuotas y la fecha de aportacion para crear el detalle de la caja
                                    var cuotasAportacion = db.APORTACION_DETALLE.Where(c => c.PAGADO == "N" && c.APORTACION == apor)
                                        .Select(c => new { c.ID, c.CUOTA, c.MONTO, c.PERIODO, c.APORTACION, c.ANIO })
                                        .OrderBy(x => x.ID).Take(cuotas_aportacion).ToList();

                                    if (periodo == null)
                                    {
                                        guardar = false;
                                        Error = false;
                                        ErrorDescripcion = "Debe aperturar el Periodo.";

                                    }
                                    else
                                    {
                                        guardar = true;
                                    }

                                    if (guardar)
                                    {
                                        //guarda el registro
                                        using (QuadeVanEntities cre = new QuadeVanEntities())
                                        {
                                            // Receipt row built as in the other branches; it is
                                            // added to cre later, right before its details.
                                            var cajas = new CAJA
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
                                                USUARIO_CREACION = this.User.Identity.GetUserName(),
                                                FECHA_CREACION = DateTime.Now,
                                                FECHA_TRANSACCION = DateTime.Now,
                                                TIPO = "D",
                                            };
                                            //Proximo Codigo
                                            var proxc = LogicaNegocio.SolicitudLogic.ProximoCodigo(caja.ID, caja.ID.Length + 1);

                                            //Buscando el CODIGO en la tabla CONSECUTIVOS
                                            var codigo = cre.CONSECUTIVOS.Where(p => p.CONSECUTIVO == caja.consecutivo).FirstOrDefault();
                                            //Efectuando el update

                                            cre.Entry(codigo).State = EntityState.Modified;
                                            // ULTIMO_VALOR is changed before any save, so the
                                            // sequence step, the CAJA row and all detail rows go
                                            // out in the one SaveChanges below, which EF runs in a
                                            // single transaction.
                                            codigo.ULTIMO_VALOR = proxc;


                                            //buscando el consecutivo
                                            //solo y solo si el monto cuotas en el que se paga es menor sera pagada sino quedara pendiente 
                                            //ejemplo si del total de 12 cuotas le ponemos a pagar 10 la 10 quedara pendiente
                                            //si le ponemos a pagar 13 las 12 que en si es el total se pagaran 
                                            // la 13 dependen el estado en el que se encuentra esa caja porcierre
                                            foreach (var rowS in cuotasAportacion)
                                            {

                                                //se crea la fila donde se insertara los datos
                                                linea = info.NewRow();
                                                //se guardan los datos de las fila en las columnas
                                                linea["ID"] = rowS.ID;
                                                // Each selected installment becomes a row with no
                                                // interest, PAGADO "N", ROC 0 and the current time
                                                // and user; FECHA_PAGO and USUARIO_PAGO are later
                                                // copied onto the installment.
                                                linea["CUOTA"] = rowS.CUOTA;
                                                linea["MONTO"] = rowS.MONTO;
                                                linea["INTERES"] = 0.00M;
                                                linea["PERIODO"] = rowS.PERIODO;
                                                linea["PAGADO"] = "N";
                                                linea["FECHA_PAGO"] = DateTime.Now;
                                                linea["USUARIO_PAGO"] = User.Identity.GetUserName();
                                                linea["ROC"] = 0;
                                                linea["TRANSACCION_CAJA"] = caja.transaccion;
                                                linea["APORTACION"] = rowS.APORTACION;//Numero de Aportacion
                                                linea["ANIO"] = rowS.ANIO;
                                                info.Rows.Add(linea);
                                            }

                                            var cajas_dea = new List<CAJA_DETALLE>();

                                            // Detail rows carry the installment's CUOTA number,
                                            // its MONTO as CANTIDAD, no interest or balance, and
                                            // the period, contribution and year of the
                                            // installment.
                                            cajas_dea = info.Rows.Cast<DataRow>().Select(rowS => new CAJA_DETALLE
                                            {
                                                TRANSACCION_CAJA = Convert.ToInt32(rowS["TRANSACCION_CAJA"]),
                                                CUOTA = Convert.ToInt32(rowS["CUOTA"]),
                                                CANTIDAD = Convert.ToDecimal(rowS["MONTO"]),
                                                INTERES = 0.00M,
                                                SALDO_ACTUAL = 0.00M,
                                                PERIODO = rowS["PERIODO"].ToString(),

                                                APORTACION = Convert.ToInt32(rowS["APORTACION"]),
                                                ANIO = Convert.ToInt32(rowS["ANIO"])
                                            }).ToList();

                                            cre.CAJA.Add(cajas);
                                            cajas_dea.ForEach(d => { d.ID_CAJA = cajas.ID; d.CONSECUTIVO = caja.consecutivo; });
                                            cre.CAJA_DETALLE.AddRange(cajas_dea);

                                            //a continuacion se hace el guardado
                                            try
                                            {
                                                // Any exception from this save is caught, not only
                                                // validation errors.
                                                cre.SaveChanges();
                                            }
                                            catch (Exception)
                                            {
                                                // The message is rebuilt by
                                                // cre.GetValidationErrors(), which validates the
                                                // tracked entities again; each entry reads
                                                // "<entity>: <messages>" with the messages joined by
                                                // commas, and entries are joined by commas too. A
                                                // failure that is not a validation error gives an
                                                // empty ErrorDescripcion.
                                                var errores = cre.GetValidationErrors().Select(ve => string.Format("{0}: {1}", ve.Entry.Entity, string.Join(",", ve.ValidationErrors.Select(mve => mve.ErrorMessage))));
                                                ErrorDescripcion = string.Join(",", errores);
                                                Error = false;
                                                return new JsonResult
                                                {
                                                    Data = new { Error, ErrorDescripcion, LoteDiario, SolicitudTraccionCaja, dato, dato2, caja.consecutivo }
                                                };

                                            }

                                            // The receipt IDs are set only after the single save
                                            // succeeded, so a failed save returns them empty.
                                            dato2 = caja.transaccion;
                                            LoteDiario = cajas.ID;
                                            SolicitudTraccionCaja = cajas.ID;

                                            // Installments are marked paid through db, one
                                            // SaveChanges each, after the receipt insert
                                            // succeeded; ROC links them to the receipt ID.
                                            foreach (DataRow rowS in info.Rows)
                                            {
                                                //se busca la cuota para actualizarla
                                                var aporta = db.APORTACION_DETALLE.Find(Convert.ToInt32(rowS["ID"]));
                                                aporta.PAGADO = "S";
                                                aporta.FECHA_PAGO = Convert.ToDateTime(rowS["FECHA_PAGO"]);
                                                aporta.USUARIO_PAGO = rowS["USUARIO_PAGO"].ToString();
                                                aporta.ROC = SolicitudTraccionCaja;
                                                db.Entry(aporta).State = EntityState.Modified;
                                                db.SaveChanges();
                                            }
                                            // Error becomes true after every installment update
                                            // has been saved.
                                            Error = true;
                                        }
                                    }
                                }
                            }

                        }
                        else
                        {
                            // Reached when the period for the current date and the member's
                            // payment type is not open.
                            ErrorDescripcion = "El Periodo actual esta cerrado";
                            Error = false;
                        }
                    }
                }


            }
            else
            {
                // Invalid model: no lookups, Error false, no message.
                Error = false;
            }
            // Shared response for every path that did not return early: successes, rule rejections
            // and the invalid model. caja.consecutivo appears in the JSON under the name
            // consecutivo.
            return new JsonResult
            {
                Data = new { Error, ErrorDescripcion, LoteDiario, SolicitudTraccionCaja, dato, dato2, caja.consecutivo }
            };

           
        }

    }
}
