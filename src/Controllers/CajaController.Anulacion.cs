/*
 * Annuls one cash receipt, found by its ID and CONSECUTIVO, and undoes what its transaction type
 * recorded elsewhere: loan installments, contribution installments, funeral aid rows, savings
 * balances, loan disbursement flags and fund balances. Before anything is written, the receipt
 * must not already be annulled, a period must exist for today and the member's payment type, and
 * that period must not be closed. All writes then run inside one database transaction. The receipt
 * is flagged first, then one branch picked by TRANSACCION reverses the related records, then a
 * shared step returns cash to the receipt's own fund for some types, and only then is the
 * transaction committed.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Models;
using Microsoft.AspNet.Identity;
using static QuadeVan.Utilidades.stm3w_Enums;

namespace QuadeVan.Controllers
{
    public partial class CajaController : Controller
    {

        /// <summary>
        /// POST requests to the Delete action reach this method. It redirects to Index after a
        /// committed annulment and re-renders the view with the receipt whenever a check fails or
        /// validation errors occur.
        /// </summary>
        [System.Web.Mvc.HttpPost, System.Web.Mvc.ActionName("Delete")]
        public ActionResult DeleteConfirmed(string id, string CONSECUTIVO)
        {

            // Buffer of (PRESTAMO, CUOTA) pairs filled by the loan branch and by the contribution
            // branch. The contribution branch stores the contribution id in the PRESTAMO column,
            // because it adds values by position.
            DataTable dt_detalle = new DataTable();
            dt_detalle.Columns.Add("PRESTAMO", typeof(int));
            dt_detalle.Columns.Add("CUOTA", typeof(int));


            // Buffer of the funeral aid detail keys (PERIODO, SOCIO_OCURRENCIA, SOCIO) that are
            // later used to reload and reset each row.
            DataTable dt_ayuda_funeral = new DataTable();
            dt_ayuda_funeral.Columns.Add("PERIODO", typeof(string));
            dt_ayuda_funeral.Columns.Add("SOCIO_OCURRENCIA", typeof(int));
            dt_ayuda_funeral.Columns.Add("SOCIO", typeof(int));


            // Never assigned in this method, so every FECHA_PAGO written from it is cleared to
            // null.
            DateTime? FECHA_DF = null;

            // The receipt is read before the ModelState check, so an invalid model still gets this
            // row passed back to the view.
            CAJA caja = db.CAJA.Where(p => p.ID == id && p.CONSECUTIVO == CONSECUTIVO).FirstOrDefault();
            // When the model state is invalid, nothing is changed and the same view is returned at
            // the end.
            if (ModelState.IsValid)
            {
                // An already annulled receipt only sets a message and falls through to the final
                // View, so annulling twice never reverses balances twice.
                if (caja.ANULADA == "S")
                {
                    ViewBag.Message = "Este Roc ya esta Anulado";
                }
                else
                {
                    // The payment type comes from the receipt's PERSONA navigation property, and
                    // it chooses which period applies.
                    var tipoPago = db.CAJA.Where(p => p.ID == id && p.CONSECUTIVO == CONSECUTIVO).Select(p => p.PERSONA.TIPO_PAGO).FirstOrDefault();

                    // The stored procedure resolves today's period for this payment type. A null
                    // result means there is no usable period, and annulment stops.
                    var periodo = db.spGetPeriodo(DateTime.Now.Date, tipoPago, 1).FirstOrDefault();
                    if (periodo == null)
                    {
                        ViewBag.Message = "El periodo no es valido.";
                    }
                    else
                    {
                        // Returns the period's ID only when that period has ESTADO "C" for the
                        // same payment type. Otherwise the default value comes back.
                        var periodo_cerrado = db.PERIODO.Where(p => p.ID == periodo && p.TIPO_PAGO == tipoPago && p.ESTADO == "C").Select(p => p.ID).FirstOrDefault();

                        // A non-empty ID here means the current period is closed, so no change is
                        // allowed in it.
                        if (!string.IsNullOrEmpty(periodo_cerrado))
                        {
                            
                            ViewBag.Message = "El periodo se encuentra Cerrado";
                        }
                        else
                        {

                            // The annulment fields are set on the tracked receipt before the
                            // transaction opens, and the first SaveChanges inside it writes them.
                            db.Entry(caja).State = EntityState.Modified;
                            caja.FECHA_MODIFICACION = DateTime.Now;
                            caja.USUARIO_MODIFICACION = User.Identity.GetUserName();
                            caja.FECHA_ANULACION = DateTime.Now;
                            caja.USUARIO_ANULACION = User.Identity.GetUserName();
                            caja.ANULADA = "S";


                            // Every SaveChanges below joins this transaction. Nothing becomes
                            // permanent until Commit at the end of the try block, so a failing
                            // branch does not leave the receipt half reversed.
                            using (var dbContextTransaction = db.Database.BeginTransaction())
                            {
                                try
                                {
                                    // Saving the receipt's annulled state first means the later
                                    // reversals run against a receipt already marked "S".
                                    db.SaveChanges();

                                    // Each branch below reverses one kind of receipt. Types that
                                    // match no branch get only the annulment flag and, where it
                                    // applies, the fund step further down.
                                    if (caja.TRANSACCION == (int)EnumTransaccionCaja.PTA_CAJA)
                                    {
                                        // Loads every detail line of this receipt. Each line names
                                        // a loan and an installment number that the receipt paid.
                                        var lstDetalle =
                                            (from d in db.CAJA_DETALLE
                                             where d.ID_CAJA == id && d.CONSECUTIVO == CONSECUTIVO
                                             select d).ToList();

                                        // Copies each line into the buffer table, so the loop
                                        // below reads plain values rather than entity objects.
                                        foreach (var d in lstDetalle)
                                        {
                                            dt_detalle.Rows.Add(d.PRESTAMO, d.CUOTA);

                                        }

                                        // Each pair is handled and saved one at a time. A receipt
                                        // that paid three installments runs three lookups and
                                        // three SaveChanges.
                                        foreach (DataRow row in dt_detalle.Rows)
                                        {

                                            var idPrestamo = Convert.ToInt32(row["PRESTAMO"]);
                                            var cuota = Convert.ToInt32(row["CUOTA"]);

                                            // Finds the installment row by loan id and installment
                                            // number (CANT_CUOTA). If none matches, FirstOrDefault
                                            // returns the default id, and Find receives that
                                            // value.
                                            var prestamo_det =
                                                (from p in db.PRESTAMO_DETALLE
                                                 where p.PRESTAMO == idPrestamo && p.CANT_CUOTA == cuota
                                                 select p.ID).FirstOrDefault();

                                            // The installment is loaded through Find, so the
                                            // changes below are made on a tracked entity and saved
                                            // by the SaveChanges at the end of the loop.
                                            PRESTAMO_DETALLE pre_det = db.PRESTAMO_DETALLE.Find(prestamo_det);
                                            db.Entry(pre_det).State = EntityState.Modified;
                                            pre_det.FECHA_MODIFICACION = DateTime.Now;
                                            pre_det.USUARIO_MODIFICACION = User.Identity.GetUserName();
                                            // Marks the installment unpaid again and clears its
                                            // payment date, payer, receipt, consecutive and
                                            // transaction links. It also sets APLICA_INTERES back
                                            // to true.
                                            pre_det.PAGADA = "N";
                                            pre_det.FECHA_PAGO = FECHA_DF;
                                            pre_det.USUARIO_PAGO = null;
                                            pre_det.ROC = null;
                                            pre_det.CONSECUTIVO = null;
                                            pre_det.TRANSACCION_CAJA = null;
                                            pre_det.APLICA_INTERES = true;
                                            // A loan whose ESTADO is 7 is set back to 6 on the
                                            // tracked entity that Find returns. Other states are
                                            // left as they are.
                                            if (db.PRESTAMO.Find(idPrestamo).ESTADO == 7)
                                                db.PRESTAMO.Find(idPrestamo).ESTADO = 6;
                                            // Saving inside the loop writes each installment and
                                            // loan change separately, all within the same open
                                            // transaction.
                                            db.SaveChanges();
                                        }

                                        // Looks for a savings movement that this same receipt and
                                        // consecutive recorded. Only if one exists is savings
                                        // reversed below.
                                        var ahorro_detalle =
                                            (from d in db.AHORRO_DETALLE where d.ROC == id && d.CONSECUTIVO == CONSECUTIVO select d)
                                            .FirstOrDefault();
                                        // The member's payment type and today's period are looked
                                        // up again, this time by caja.SOCIO, so that they can be
                                        // stamped on the reversing savings entry.
                                        var tipo_pago = (from p in db.PERSONA where p.ID == caja.SOCIO select p.TIPO_PAGO)
                                            .FirstOrDefault();
                                        var periodo1 =
                                            db.spGetPeriodo(DateTime.Now.Date, tipo_pago, 1)
                                                        .FirstOrDefault();

                                        // When this receipt recorded no savings movement, the loan
                                        // branch ends after resetting the installments.
                                        if (ahorro_detalle != null)
                                        {

                                            // Takes the first savings account found for the
                                            // member. The reversing entry and the balance change
                                            // both go to that account.
                                            var idAhorro =
                                                (from a in db.AHORRO where a.SOCIO == caja.SOCIO select a.ID)
                                                .FirstOrDefault();

                                            // Reversing entry of type "E" for the receipt's full
                                            // DOLAR amount, in currency 1. It carries the receipt
                                            // id, consecutive, transaction type, today's period
                                            // and the payment type, so that it can be traced back
                                            // to this annulment.
                                            AHORRO_DETALLE ah_detalle = new AHORRO_DETALLE()
                                            {
                                                AHORRO = idAhorro,
                                                TRANSACCION = "E",
                                                MONTO = caja.DOLAR,
                                                MONEDA = 1,
                                                FECHA_TRANSACCION = DateTime.Now,
                                                EXTRAORDINARIO = false,
                                                USUARIO_TRANSACCION = User.Identity.GetUserName(),
                                                ROC = id,
                                                CONSECUTIVO = caja.CONSECUTIVO,
                                                TRANSACCION_CAJA = caja.TRANSACCION,
                                                PERIODO = periodo1,
                                                TIPO_PAGO = tipo_pago,
                                                CONCEPTO = "Anulacion de Roc#" + id
                                            };
                                            db.AHORRO_DETALLE.Add(ah_detalle);
                                            // Adds the dollar amount back to the account's
                                            // SALDO_ACTUAL. For example, a balance of 200 and a
                                            // DOLAR of 50 becomes 250.
                                            db.AHORRO.Find(idAhorro).SALDO_ACTUAL += caja.DOLAR;
                                            db.SaveChanges();

                                            // The savings application row is keyed by the original
                                            // movement's period, its account's member (through
                                            // AHORRO1) and its payment type. If it exists, it is
                                            // deleted; if not, nothing more is done.
                                            var aplicacion = db.APLICACION_AHORRO.Find(ahorro_detalle.PERIODO, ahorro_detalle.AHORRO1.SOCIO, ahorro_detalle.TIPO_PAGO);
                                            if (aplicacion != null)
                                            {
                                                db.Entry(aplicacion).State = EntityState.Deleted;//Hacemos una eliminación
                                                db.SaveChanges();
                                            }
                                        }



                                    }
                                    else if (caja.TRANSACCION == (int)EnumTransaccionCaja.APORTACION)
                                    {
                                        // Same detail lookup as the loan branch, but here each
                                        // line's APORTACION and CUOTA identify a contribution
                                        // installment.
                                        var lstDetalle =
                                            (from d in db.CAJA_DETALLE
                                             where d.ID_CAJA == id && d.CONSECUTIVO == CONSECUTIVO
                                             select d).ToList();

                                        foreach (var d in lstDetalle)
                                        {
                                            // The contribution id goes into the first column,
                                            // named PRESTAMO. The loop below reads it back by
                                            // index 0 for that reason.
                                            dt_detalle.Rows.Add(d.APORTACION, d.CUOTA);

                                        }

                                        foreach (DataRow row in dt_detalle.Rows)
                                        {

                                            // Index 0 is the contribution id stored in the
                                            // PRESTAMO column.
                                            var idAportacion = Convert.ToInt32(row[0]);
                                            var cuota = Convert.ToInt32(row["CUOTA"]);

                                            // Finds the contribution installment by contribution
                                            // id and installment number, and then loads it with
                                            // Find so that the edits are tracked.
                                            var aportDet =
                                                (from p in db.APORTACION_DETALLE
                                                 where p.APORTACION == idAportacion && p.CUOTA == cuota
                                                 select p.ID).FirstOrDefault();

                                            APORTACION_DETALLE apo_det = db.APORTACION_DETALLE.Find(aportDet);
                                            db.Entry(apo_det).State = EntityState.Modified;
                                            apo_det.PAGADO = "N";
                                            apo_det.FECHA_PAGO = FECHA_DF;
                                            // Unlike the loan branch, the payer is set to an empty
                                            // string and ROC to "0" rather than null, while
                                            // FECHA_PAGO is cleared to null.
                                            apo_det.USUARIO_PAGO = "";
                                            apo_det.ROC = "0";
                                            db.SaveChanges();
                                        }


                                    }
                                    else if (caja.TRANSACCION == (int)EnumTransaccionCaja.PTA_FUNERAL) //AYUDA_FUNERAL_DET
                                    {
                                        // Funeral aid details are matched by receipt ID and member
                                        // only. CONSECUTIVO does not take part in this filter.
                                        var lstDetalle =
                                            (from d in db.AYUDA_FUNERAL_DET where d.ROC == caja.ID && d.SOCIO == caja.SOCIO select d).ToList();


                                        foreach (var d in lstDetalle)
                                        {
                                            // Only the three key values are buffered, and each row
                                            // is reloaded below before it is changed.
                                            dt_ayuda_funeral.Rows.Add(d.PERIODO, d.SOCIO_OCURRENCIA, d.SOCIO);
                                        }

                                        // Each buffered key reloads its funeral aid detail by
                                        // period, occurrence member and member, and the row is
                                        // then reset and saved on its own.
                                        foreach (DataRow row in dt_ayuda_funeral.Rows)
                                        {

                                            string periodoFila = row["PERIODO"].ToString();

                                            int socio = Convert.ToInt32(row["SOCIO"]);

                                            int socio_ocurrencia = Convert.ToInt32(row["SOCIO_OCURRENCIA"]);

                                            // When several rows share the same three keys,
                                            // FirstOrDefault takes only the first of them.
                                            var ayudaDet =
                                                db.AYUDA_FUNERAL_DET.Where(p => p.PERIODO == periodoFila && p.SOCIO_OCURRENCIA == socio_ocurrencia
                                                && p.SOCIO == socio).FirstOrDefault();

                                            db.Entry(ayudaDet).State = EntityState.Modified;
                                            ayudaDet.PAGADO = "N";
                                            // Payment data is cleared in the same way as in the
                                            // contribution branch: null date, empty payer and ROC
                                            // "0".
                                            ayudaDet.FECHA_PAGO = FECHA_DF;
                                            ayudaDet.USUARIO_PAGO = "";
                                            ayudaDet.ROC = "0";
                                            db.SaveChanges();
                                        }

                                        // Funeral aid header rows linked to this receipt and
                                        // consecutive get APLICADO set to "N", so that they count
                                        // as not applied again.
                                        foreach (var ayuda in db.AYUDA_FUNERAL.Where(a => a.ROC == id && a.CONSECUTIVO == CONSECUTIVO).ToList())
                                        {
                                            db.Entry(ayuda).State = EntityState.Modified;
                                            ayuda.APLICADO = "N";
                                            db.SaveChanges();
                                        }


                                    }
                                    else if (caja.TRANSACCION == (int)EnumTransaccionCaja.DEPOSITO_AHORRO || caja.TRANSACCION == 8)
                                    {

                                        // Selecting an int id makes FirstOrDefault return 0 when
                                        // this receipt left no savings movement, and that is what
                                        // the check below tests.
                                        int idAhorroDet = (from d in db.AHORRO_DETALLE where d.ROC == id && d.CONSECUTIVO == CONSECUTIVO select d.ID).FirstOrDefault();

                                        // Payment type and period are looked up for the member.
                                        // Only the period is written to the new entry.
                                        var tipo_pago = (from p in db.PERSONA where p.ID == caja.SOCIO select p.TIPO_PAGO).FirstOrDefault();
                                        var periodo1 =
                                           db.spGetPeriodo(DateTime.Now.Date, tipo_pago, 1)
                                                       .FirstOrDefault();

                                        // A real savings movement id is greater than 0. Without
                                        // one, a deposit annulment leaves savings untouched.
                                        if (idAhorroDet > 0)
                                        {

                                            var idAhorro =
                                          (from a in db.AHORRO where a.SOCIO == caja.SOCIO select a.ID)
                                          .FirstOrDefault();

                                            // Entry of type "S" records the money leaving the
                                            // account. It holds the receipt id and today's period,
                                            // but no consecutive or payment type.
                                            AHORRO_DETALLE ah_detalle = new AHORRO_DETALLE()
                                            {
                                                AHORRO = idAhorro,
                                                TRANSACCION = "S",
                                                MONTO = caja.DOLAR,
                                                MONEDA = 1,
                                                FECHA_TRANSACCION = DateTime.Now,
                                                EXTRAORDINARIO = false,
                                                USUARIO_TRANSACCION = User.Identity.GetUserName(),
                                                ROC = id,
                                              
                                                PERIODO = periodo1,
                                                
                                                CONCEPTO = "Anulación de Roc#" + id
                                            };
                                            db.AHORRO_DETALLE.Add(ah_detalle);
                                            // Removes the deposited dollars from the balance. For
                                            // example, 500 with a DOLAR of 100 becomes 400.
                                            db.AHORRO.Find(idAhorro).SALDO_ACTUAL -= caja.DOLAR;
                                            db.SaveChanges();
                                        }
                                    }
                                    else if (caja.TRANSACCION == 9)
                                    {

                                        // Type 9 follows the same lookup as the deposit branch,
                                        // but its effect goes the other way.
                                        int idAhorroDet = (from d in db.AHORRO_DETALLE where d.ROC == id && d.CONSECUTIVO == CONSECUTIVO select d.ID)
                                            .FirstOrDefault();

                                        var tipo_pago = (from p in db.PERSONA where p.ID == caja.SOCIO select p.TIPO_PAGO)
                                            .FirstOrDefault();
                                        var periodo1 =
                                           db.spGetPeriodo(DateTime.Now.Date, tipo_pago, 1)
                                                       .FirstOrDefault();


                                        // The reversal runs only when this receipt recorded a
                                        // savings movement, which gives an id greater than 0.
                                        if (idAhorroDet > 0)
                                        {
                                            var idAhorro =
                                          (from a in db.AHORRO where a.SOCIO == caja.SOCIO select a.ID)
                                          .FirstOrDefault();

                                            // Entry of type "E" with full traceability fields,
                                            // built the same way as the savings reversal in the
                                            // loan branch.
                                            AHORRO_DETALLE ah_detalle = new AHORRO_DETALLE()
                                            {
                                                AHORRO = idAhorro,
                                                TRANSACCION = "E",
                                                MONTO = caja.DOLAR,
                                                MONEDA = 1,
                                                FECHA_TRANSACCION = DateTime.Now,
                                                EXTRAORDINARIO = false,
                                                USUARIO_TRANSACCION = User.Identity.GetUserName(),
                                                ROC = id,
                                                CONSECUTIVO = caja.CONSECUTIVO,
                                                TRANSACCION_CAJA = caja.TRANSACCION,
                                                PERIODO = periodo1,
                                                TIPO_PAGO = tipo_pago,
                                                CONCEPTO = "Anulacion de Roc#" + id
                                            };
                                            db.AHORRO_DETALLE.Add(ah_detalle);
                                            // Type 9 adds the dollar amount back to the balance,
                                            // the opposite of the deposit branch, which subtracts.
                                            db.AHORRO.Find(idAhorro).SALDO_ACTUAL += caja.DOLAR;
                                            db.SaveChanges();
                                        }

                                    }
                                    else if (caja.TRANSACCION == 3 || caja.TRANSACCION == 5 || caja.TRANSACCION == 13 ||
                                             caja.TRANSACCION == 15)
                                    {
                                        // The fund comes from the TRANSACCION_CAJA setup for this
                                        // transaction type, not from the receipt's own FONDO.
                                        var fondo = (from f in db.TRANSACCION_CAJA
                                                     where f.ID_TRANSACCION_CAJA == caja.TRANSACCION
                                                     select f.FONDO).FirstOrDefault();
                                        // The fund's currency decides whether the DOLAR or the
                                        // CORDOBA amount of the receipt is used. Any currency
                                        // other than 1 or 2 changes nothing.
                                        var moneda = (from f in db.TIPO_FONDO where f.ID == fondo select f.MONEDA)
                                            .FirstOrDefault();
                                        var tipoFondo = db.TIPO_FONDO.Find(fondo);

                                        // Nullable decimals: if a balance or an amount is null,
                                        // the sum or difference is null and is stored as null.
                                        decimal? restar = 0;
                                        decimal? sumar = 0;

                                        // Annulment moves the amount back from SALDO_RESTANTE to
                                        // SALDO_ACTUAL. For example, SALDO_ACTUAL 1000,
                                        // SALDO_RESTANTE 300 and DOLAR 50 become 1050 and 250.
                                        if (moneda == 1)//DOLARES
                                        {
                                            restar = tipoFondo.SALDO_RESTANTE - caja.DOLAR;
                                            sumar = tipoFondo.SALDO_ACTUAL + caja.DOLAR;
                                            tipoFondo.SALDO_ACTUAL = sumar;
                                            tipoFondo.SALDO_RESTANTE = restar;
                                            tipoFondo.USUARIO_MODIFICACION = User.Identity.GetUserName();
                                            tipoFondo.FECHA_MODIFICACION = DateTime.Now;
                                            db.Entry(tipoFondo).State = EntityState.Modified;
                                            db.SaveChanges();


                                        }
                                        else if (moneda == 2)//CORDOBAS
                                        {
                                            // The same transfer as the dollar branch, but it uses
                                            // the receipt's CORDOBA amount.
                                            restar = tipoFondo.SALDO_RESTANTE - caja.CORDOBA;
                                            sumar = tipoFondo.SALDO_ACTUAL + caja.CORDOBA;
                                            tipoFondo.SALDO_ACTUAL = sumar;
                                            tipoFondo.SALDO_RESTANTE = restar;
                                            tipoFondo.USUARIO_MODIFICACION = User.Identity.GetUserName();
                                            tipoFondo.FECHA_MODIFICACION = DateTime.Now;
                                            db.Entry(tipoFondo).State = EntityState.Modified;
                                            db.SaveChanges();
                                        }



                                    }
                                    else if (caja.TRANSACCION == 14)
                                    {
                                        // Takes the loan from the receipt's first detail line.
                                        // That loan's disbursement is the one undone.
                                        int? prestamo = (from d in db.CAJA_DETALLE where d.ID_CAJA == caja.ID && d.CONSECUTIVO == caja.CONSECUTIVO select d.PRESTAMO).FirstOrDefault();

                                        PRESTAMO pre = db.PRESTAMO.Find(prestamo);

                                        // Setting DESEMBOLSO to "N" marks the loan as not
                                        // disbursed again.
                                        pre.DESEMBOLSO = "N";

                                        pre.FECHA_MODIFICACION = DateTime.Now;
                                        pre.USUARIO_MODIFICACION = User.Identity.GetUserName();
                                        db.Entry(pre).State = EntityState.Modified;
                                        db.SaveChanges();


                                        //ACTUALIZA SALDOS EN TIPO_FONDO
                                        var fondo = (from f in db.TRANSACCION_CAJA
                                                      where f.ID_TRANSACCION_CAJA == caja.TRANSACCION
                                                      select f.FONDO).FirstOrDefault();

                                        // As with types 3, 5, 13 and 15, the fund comes from the
                                        // transaction-type setup.
                                        var tipoFondo = db.TIPO_FONDO.Find(fondo);

                                        decimal? restar = 0;
                                        decimal? sumar = 0;

                                        // This works the opposite way to the 3, 5, 13, 15 branch,
                                        // and it always uses DOLAR whatever the fund's currency.
                                        // For example, SALDO_ACTUAL 1000, SALDO_RESTANTE 300 and
                                        // DOLAR 50 become 950 and 350.
                                        restar = tipoFondo.SALDO_RESTANTE + caja.DOLAR;
                                        sumar = tipoFondo.SALDO_ACTUAL - caja.DOLAR;
                                        tipoFondo.SALDO_ACTUAL = sumar;
                                        tipoFondo.SALDO_RESTANTE = restar;

                                        tipoFondo.USUARIO_MODIFICACION = User.Identity.GetUserName();
                                        tipoFondo.FECHA_MODIFICACION = DateTime.Now;
                                        db.Entry(tipoFondo).State = EntityState.Modified;
                                        db.SaveChanges();



                                    }
                                    else if (caja.TRANSACCION == 17)//ENTREGA DE UTILIDADES
                                    {
                                        // Uses the member's first contribution record.
                                        var aportacion = (from p in db.APORTACION where p.SOCIO == caja.SOCIO select p).FirstOrDefault();

                                        decimal? retiros = 0;

                                        // Subtracts the receipt's CORDOBA amount from the recorded
                                        // withdrawals. For example, RETIROS 800 and CORDOBA 200
                                        // leave 600. A null on either side leaves null.
                                        retiros = aportacion.RETIROS - caja.CORDOBA;

                                        aportacion.RETIROS = retiros;

                                        db.Entry(aportacion).State = EntityState.Modified;
                                        db.SaveChanges();
                                    }

                                    //DEVUELVE AL FONDO LO QUE MOVIERON DIVISAS (1, 2), RETIRO DE APORTACIONES (17) Y AYUDA FUNERAL EN EFECTIVO (4)
                                    if (caja.TRANSACCION == 1 || caja.TRANSACCION == 2 || caja.TRANSACCION == 17 || (caja.TRANSACCION == (int)EnumTransaccionCaja.PTA_FUNERAL && string.IsNullOrEmpty(caja.NUMERO_DEPOSITO)))
                                    {
                                        // This step runs after the branch above and uses the
                                        // receipt's own FONDO. For type 17 it adds to the RETIROS
                                        // change, and for funeral aid it runs only when there is
                                        // no deposit number.
                                        var tipoFondo = db.TIPO_FONDO.Find(caja.FONDO);
                                        // The fund's currency picks the amount: DOLAR for currency
                                        // 1, and CORDOBA for any other value.
                                        var monto = tipoFondo.MONEDA == 1 ? caja.DOLAR : caja.CORDOBA;
                                        // The fund entity comes from Find and is tracked, so these
                                        // assignments are saved without setting its state. For
                                        // example, SALDO_ACTUAL 1000, SALDO_RESTANTE 300 and an
                                        // amount of 50 become 950 and 350.
                                        tipoFondo.SALDO_ACTUAL = tipoFondo.SALDO_ACTUAL - monto;
                                        tipoFondo.SALDO_RESTANTE = tipoFondo.SALDO_RESTANTE + monto;
                                        db.SaveChanges();
                                    }

                                    // Reached only when every step above saved without throwing.
                                    // Only then do the receipt flag and all reversals become
                                    // permanent together.
                                    dbContextTransaction.Commit();
                                }
                                catch (DbEntityValidationException e)
                                {
                                    // Rolls back everything, including the receipt's annulled
                                    // flag. Only entity validation errors are caught here, so
                                    // other exceptions leave the method without Commit.
                                    dbContextTransaction.Rollback();
                                    foreach (var eve in e.EntityValidationErrors)
                                    {
                                        var entry = eve.Entry;
                                        string tipo = entry.Entity.GetType().Name;
                                        foreach (var ve in eve.ValidationErrors)
                                        {
                                            // One message for each failed property, naming the
                                            // entity type and the property.
                                            string mensaje = $"Error '{ve.ErrorMessage}' occurred in {tipo} at {ve.PropertyName}";

                                            // Messages are joined with no separator into
                                            // ViewBag.Message.
                                            ViewBag.Message += mensaje;
                                        }
                                    }
                                    // The view gets the tracked receipt, whose in-memory fields
                                    // may still show the annulment values that were rolled back.
                                    return View(caja);
                                }
                            }


                            // A successful annulment redirects to the list instead of showing the
                            // receipt again.
                            return RedirectToAction("Index");
                        }
                    }
                }
            }

            // Reached for an invalid model state, an already annulled receipt, a missing period or
            // a closed period, each with its message set above, except for the invalid model
            // state.
            return View(caja);
        }
    }
}
