/*
 * Drives CajaController the way its forms do. Each receipt first takes the next receipt ID and
 * sequence from GetConsecutivo, then posts Create (cash in) or Retiro (cash out) with them. Anular
 * posts Delete and checks that the receipt is marked annulled. Setup uses plain SQL for members,
 * loans, instalments, contributions and funeral charges. After each receipt and its annulment,
 * balances, paid flags and fund balances are read straight from the tables to see what moved and
 * that it moved back. In both actions' answers the Error flag is true when the receipt was saved.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Controllers;
using QuadeVan.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuadeVan.Tests
{
    using static Db;
    using static Mvc;

    /// <summary>
    /// The cash desk (CajaController): each receipt kind of Create and Retiro, its annulment, the fund check and the
    /// lists. Each test uses a pay type of its own (121 to 139) with a period holding today, so its members' periods
    /// are seen by no other test. The funds (TIPO_FONDO) are shared rows: the tests that read them set them first,
    /// and they all sit in this one class, whose tests xunit runs one after another. Receipt numbers come from the
    /// CONSECUTIVOS rows that payroll receipts also take (read, then advanced, without a lock): classes that make
    /// receipts belong to the collection below so that xunit does not run them side by side.
    /// </summary>
    public class CajaTests
    {
        [Fact]
        public void Cash_list_of_today_and_history_by_dates_show_a_savings_deposit()
        {
            // Period 05 of pay type 121 holds today, so the receipt falls in an open period.
            int socio = Socio(121, "05");
            // Transaction 7, a savings deposit, is paid by deposit slip (D) with its slip number.
            var recibo = Create(new { transaccion = 7, FormaPago = "D", minuta = "M-121", socio, monto_dolar = 40m, tc = 36.5m, concepto = "Depósito 121" });

            // GetCajas returns today's receipts under Data. GetCaja takes a date range and returns
            // them under lowercase data.
            var hoy = (JArray)Json(Mvc.Post<CajaController>("GetCajas"))["Data"];
            var historial = (JArray)Json(Mvc.Post<CajaController>("GetCaja", new { desde = DateTime.Today.AddDays(-1), hasta = DateTime.Today }))["data"];

            foreach (var filas in new[] { hoy, historial })
            {
                // A receipt is identified by ID and CONSECUTIVO together.
                var fila = filas.Single(f => (string)f["ID"] == recibo.Item1 && (string)f["CONSECUTIVO"] == recibo.Item2);
                // Each row shows the transaction's description, the posted concept and No for not
                // annulled.
                Assert.Equal(new[] { "Depósito de ahorro", "Depósito 121", "No" }, new[] { (string)fila["TRANSACCION"], (string)fila["CONCEPTO"], (string)fila["ANULADA"] });
            }
            Assert.IsType<ViewResult>(Mvc.Get<CajaController>("Index"));
            Assert.IsType<ViewResult>(Mvc.Get<CajaController>("Caja_Historial"));
        }

        [Fact]
        public void Buying_currency_moves_the_fund_its_annulment_gives_it_back_and_it_is_refused_by_deposit_and_once_the_fund_is_60_or_100_percent_used()
        {
            int socio = Socio(122, "05");
            Fondo(1, restante: 150000m, actual: 50000m);                      // 25 % of 200000 used

            // Compra takes a fresh receipt number on each call. Buying currency by deposit slip is
            // refused, and in cash (E) it is accepted.
            var deposito = Json(Mvc.Post<CajaController>("Create", Compra(socio, "D")));
            var r = Json(Mvc.Post<CajaController>("Create", Compra(socio, "E")));
            Assert.Equal("Esta forma de pago no aplica para esta transacción", (string)deposito["ErrorDescripcion"]);
            Assert.True((bool)r["Error"], (string)r["ErrorDescripcion"]);
            Assert.Equal(new[] { 150000m + 0m - 3650m, 50000m + 3650m }, FondoSaldos(1));   // cantR leaves the fund
            // The saved receipt's key comes back as SolicitudTraccionCaja and consecutivo.
            Anular(Tuple.Create((string)r["SolicitudTraccionCaja"], (string)r["consecutivo"]));
            Assert.Equal(new[] { 150000m, 50000m }, FondoSaldos(1));

            Fondo(1, restante: 70000m, actual: 130000m);                      // 65 %
            // At 65 % used the purchase is refused with the 60 % message, and at 100 % the message
            // changes. Both refusals set Error false.
            var a60 = Json(Mvc.Post<CajaController>("Create", Compra(socio, "E")));
            Fondo(1, restante: 0m, actual: 200000m);                          // 100 %
            var a100 = Json(Mvc.Post<CajaController>("Create", Compra(socio, "E")));

            Assert.Equal(new object[] { false, "El fondo para esta transacción ya agoto su 60%, favor proceda a realizar un reembolso para continuar" },
                         new object[] { (bool)a60["Error"], (string)a60["ErrorDescripcion"] });
            Assert.Equal(new object[] { false, "El fondo para esta transacción ya se agoto, favor proceda a realizar un reembolso para continuar" },
                         new object[] { (bool)a100["Error"], (string)a100["ErrorDescripcion"] });
            // Only one receipt exists for this member: the annulled purchase is kept with ANULADA
            // S, and the refused attempts left no row.
            Assert.Equal(1, Scalar("SELECT count(*)::int FROM \"CAJA\" WHERE \"SOCIO\" = {0}", socio));
            // The fund is reset to unused for the tests that read it after this one.
            Fondo(1, restante: 200000m, actual: 0m);
        }

        [Fact]
        public void Reimbursement_tops_the_fund_up_within_its_ceiling_and_its_annulment_takes_it_back()
        {
            int socio = Socio(123, "05");
            Fondo(1, restante: 150000m, actual: 50000m);

            // 60000 added to the 150000 remaining would pass the fund's ceiling, so transaction 3
            // is refused.
            var techo = Json(Mvc.Post<CajaController>("Create", new { transaccion = 3, FormaPago = "E", socio, monto_cordoba = 60000m, tc = 36.5m }));
            var recibo = Create(new { transaccion = 3, FormaPago = "E", socio, monto_cordoba = 3650m, monto_dolar = 100m, tc = 36.5m });

            Assert.Equal("El reembolso más el saldo del fondo supera el techo del mismo", (string)techo["ErrorDescripcion"]);
            // The 3650 reimbursement moves 150000 + 3650 = 153650 to remaining and 50000 − 3650 =
            // 46350 to current.
            Assert.Equal(new[] { 153650m, 46350m }, FondoSaldos(1));
            Anular(recibo);
            Assert.Equal(new[] { 150000m, 50000m }, FondoSaldos(1));
            Fondo(1, restante: 200000m, actual: 0m);
        }

        [Fact]
        public void Loan_payment_pays_the_earliest_unpaid_instalments_numbers_its_receipt_and_its_annulment_unpays_them_and_reopens_the_paid_off_loan()
        {
            int socio = Socio(124, "05");
            // A type-1 loan already disbursed, in state 6, for 300 with a total of 330 over 3
            // instalments.
            int prestamo = Prestamo(socio, 124, tipo: 1, desembolso: "S");
            int[] cuotas = { Cuota(prestamo, 3), Cuota(prestamo, 2), Cuota(prestamo, 1) };   // stored last first

            // Paying everything (PT) covers three unpaid instalments of 110, i.e. 330.
            var dato = Json(Mvc.Post<CajaController>("GetDatoPrestamo", new { prestamo, paga = "PT" }));
            // One instalment, then two more, each on its own receipt number from GetConsecutivo.
            var primero = Create(new { transaccion = 6, FormaPago = "D", socio, prestamo, Pago = "AB", cant_cuotas = 1, monto_dolar = 110m, tc = 36.5m });
            var segundo = Create(new { transaccion = 6, FormaPago = "D", socio, prestamo, Pago = "AB", cant_cuotas = 2, monto_dolar = 220m, tc = 36.5m });

            Assert.Equal(new[] { 3m, 330m }, new[] { (decimal)dato["cantMeses"], (decimal)dato["total"] });
            Assert.NotEqual(primero.Item1, segundo.Item1);
            // The first receipt's ID lands as ROC on instalment 1 (cuotas[2]), so payment follows
            // instalment number, not insertion order.
            Assert.Equal(primero.Item1, Texto("SELECT \"ROC\" FROM \"PRESTAMO_DETALLE\" WHERE \"ID\" = {0}", cuotas[2]));
            // With all three paid the loan goes from state 6 to 7. Annulling the second receipt
            // returns it to 6 and unpays only instalments 2 and 3.
            Assert.Equal(7, Scalar("SELECT \"ESTADO\" FROM \"PRESTAMO\" WHERE \"ID\" = {0}", prestamo));

            Anular(segundo);
            Assert.Equal(6, Scalar("SELECT \"ESTADO\" FROM \"PRESTAMO\" WHERE \"ID\" = {0}", prestamo));
            Assert.Equal("S,N,N", Texto("SELECT string_agg(\"PAGADA\", ',' ORDER BY \"CANT_CUOTA\") FROM \"PRESTAMO_DETALLE\" WHERE \"PRESTAMO\" = {0}", prestamo));
        }

        [Fact]
        public void Partial_early_repayment_sums_the_next_due_instalments()
        {
            // Pay type 138 gets no period.
            int socio = Socio(138, null);
            int prestamo = Prestamo(socio, 138, tipo: 1, desembolso: "S");
            for (int n = 8; n >= 1; n--) Cuota(prestamo, n);                  // stored last first
            // Instalment amounts become 100 plus their number, i.e. 101 to 108.
            Sql("UPDATE \"PRESTAMO_DETALLE\" SET \"CUOTA\" = 100 + \"CANT_CUOTA\" WHERE \"PRESTAMO\" = {0}", prestamo);

            var dato = Json(Mvc.Post<CajaController>("GetDatoPrestamo", new { prestamo, paga = "CT" }));

            // Partial repayment (CT) gives cantMeses 2 and the sum of the first two due, 101 + 102
            // = 203.
            Assert.Equal(new[] { 2m, 101m + 102m }, new[] { (decimal)dato["cantMeses"], (decimal)dato["total"] });
        }

        [Fact]
        public void Savings_applied_to_a_loan_once_per_period_and_given_back_by_the_annulment()
        {
            int socio = Socio(125, "05", ahorro: 1000m);
            int prestamo = Prestamo(socio, 125, tipo: 1, desembolso: "S");
            Cuota(prestamo, 1); Cuota(prestamo, 2);

            // Applying savings (AA) to one 110 instalment leaves 1000 − 110 = 890.
            var aplicado = Create(new { transaccion = 6, FormaPago = "AA", socio, prestamo, Pago = "AB", cant_cuotas = 1, monto_dolar = 110m, tc = 36.5m });
            // A second application in the same period is refused. This call posts ID 0 instead of
            // a fresh receipt number.
            var otraVez = Json(Mvc.Post<CajaController>("Create", new { transaccion = 6, FormaPago = "AA", socio, prestamo, Pago = "AB", cant_cuotas = 1, monto_dolar = 110m, tc = 36.5m, ID = "0" }));

            Assert.Equal("El socio ya hizo uso de su derecho de aplicar ahorros a su deudas en este periodo!", (string)otraVez["ErrorDescripcion"]);
            Assert.Equal(890, Scalar("SELECT \"SALDO_ACTUAL\"::int FROM \"AHORRO\" WHERE \"SOCIO\" = {0}", socio));
            Anular(aplicado);
            Assert.Equal(1000, Scalar("SELECT \"SALDO_ACTUAL\"::int FROM \"AHORRO\" WHERE \"SOCIO\" = {0}", socio));
            // The savings detail holds the withdrawal S, then the deposit E that the annulment
            // adds back.
            Assert.Equal("S:110.0000,E:110.0000", Texto("SELECT string_agg(d.\"TRANSACCION\" || ':' || d.\"MONTO\", ',' ORDER BY d.\"ID\") FROM \"AHORRO_DETALLE\" d JOIN \"AHORRO\" a ON a.\"ID\" = d.\"AHORRO\" WHERE a.\"SOCIO\" = {0}", socio));
            // After the annulment no APLICACION_AHORRO row is left for the member.
            Assert.Equal(0, Scalar("SELECT count(*)::int FROM \"APLICACION_AHORRO\" WHERE \"SOCIO\" = {0}", socio));
        }

        [Fact]
        public void Savings_deposit_only_by_deposit_slip_adds_to_the_savings_and_its_annulment_withdraws_it()
        {
            int socio = Socio(126, "05", ahorro: 100m);

            // Cash is refused for a savings deposit, while a deposit slip adds 40 to the 100.
            var efectivo = Json(Mvc.Post<CajaController>("Create", new { transaccion = 7, FormaPago = "E", socio, monto_dolar = 40m, tc = 36.5m }));
            var recibo = Create(new { transaccion = 7, FormaPago = "D", minuta = "M-126", socio, monto_dolar = 40m, tc = 36.5m });

            Assert.Equal("Esta forma de pago no aplica para esta transacción", (string)efectivo["ErrorDescripcion"]);
            Assert.Equal(140, Scalar("SELECT \"SALDO_ACTUAL\"::int FROM \"AHORRO\" WHERE \"SOCIO\" = {0}", socio));
            Anular(recibo);
            Assert.Equal(100, Scalar("SELECT \"SALDO_ACTUAL\"::int FROM \"AHORRO\" WHERE \"SOCIO\" = {0}", socio));
            // Here the order is E then S: first the deposit, then the withdrawal the annulment
            // makes.
            Assert.Equal("E:40.0000,S:40.0000", Texto("SELECT string_agg(d.\"TRANSACCION\" || ':' || d.\"MONTO\", ',' ORDER BY d.\"ID\") FROM \"AHORRO_DETALLE\" d JOIN \"AHORRO\" a ON a.\"ID\" = d.\"AHORRO\" WHERE a.\"SOCIO\" = {0}", socio));
        }

        [Fact]
        public void Contribution_payment_pays_the_earliest_instalments_and_its_annulment_unpays_them()
        {
            int socio = Socio(127, "05");
            int aportacion = Scalar("SELECT \"ID\" FROM \"APORTACION\" WHERE \"SOCIO\" = {0}", socio);
            for (int n = 3; n >= 1; n--)                                      // stored last first
                Sql("INSERT INTO \"APORTACION_DETALLE\" (\"ID\", \"APORTACION\", \"CUOTA\", \"MONTO\", \"FECHA_TRANSACCION\", \"ANIO\", \"PERIODO\", \"TIPO_PAGO\", \"PAGADO\") " +
                    "VALUES (5000000 + {0} * 10 + {1}, {0}, {1}, 40 + {1}, now(), 2091, '052091', 127, 'N')", aportacion, n);

            // Contribution amounts are 40 plus the instalment number, so the first two make 41 +
            // 42 = 83.
            var monto = Json(Mvc.Post<CajaController>("GetMontoAportacion", new { aportacion, paga = "AB", cuotas = 2 }));
            // Pays contribution instalments 1 and 2 (AB, two instalments) with 83 in córdobas.
            var recibo = Create(new { transaccion = 10, FormaPago = "E", socio, aportacion, Pago_aportacion = "AB", cant_cuotas_aportacion = 2, monto_cordoba = 83m, tc = 36.5m });

            Assert.Equal(83m, (decimal)monto["Monto"]);
            Assert.Equal("S,S,N", Texto("SELECT string_agg(\"PAGADO\", ',' ORDER BY \"CUOTA\") FROM \"APORTACION_DETALLE\" WHERE \"APORTACION\" = {0}", aportacion));
            Anular(recibo);
            Assert.Equal("N,N,N", Texto("SELECT string_agg(\"PAGADO\", ',' ORDER BY \"CUOTA\") FROM \"APORTACION_DETALLE\" WHERE \"APORTACION\" = {0}", aportacion));
        }

        [Fact]
        public void Funeral_aid_is_collected_with_its_detail_line_and_paid_out_moving_the_fund_a_collection_without_a_charge_is_refused_and_the_annulments_unpay_the_charge_and_the_aid_and_give_the_fund_back()
        {
            // The deceased's member has period 05 open. The member who pays the charge has no
            // period of its own.
            int fallecido = Socio(128, "05");
            int socio = Socio(128, null);
            // These rows are the funeral charge and the detail line that charges the paying member
            // 25 for it.
            Sql("INSERT INTO \"AYUDA_FUNERAL\" (\"PERIODO\", \"SOCIO\", \"TIPO_PAGO\", \"TIPO_PAGO_SOCIO\", \"PARENTESCO\", \"FECHA_OCURRENCIA\", \"NOMBRE_FALLECIDO\", \"APLICADO\") " +
                "VALUES ('052091', {0}, 128, 128, 1, now(), 'Padre del socio', 'N')", fallecido);
            Sql("INSERT INTO \"AYUDA_FUNERAL_DET\" (\"PERIODO\", \"LINEA\", \"SOCIO_OCURRENCIA\", \"SOCIO\", \"TIPO_PAGO\", \"TIPO_PAGO_SOCIO\", \"MONTO\", \"PAGADO\") " +
                "VALUES ('052091', 1, {0}, {1}, 128, 128, 25, 'N')", fallecido, socio);
            Fondo(4, restante: 50000m, actual: 0m);

            // periodo is posted as NN/YYYY while the tables store NNYYYY.
            var cobro = Json(Mvc.Post<CajaController>("GetMontoAyudaFuneral", new { socio, periodo = "05/2091", socio_ocur = fallecido }));
            var recibo = Create(new { transaccion = 4, FormaPago = "E", socio, socio_ocurrencia = fallecido, periodesc_funeral = "05/2091", monto_cordoba = 25m, tc = 36.5m });
            var c = Consecutivo(4);
            // This collection names the paying member as the deceased's member, for whom there is
            // no charge. It uses its own receipt number from GetConsecutivo.
            var sinCargo = Json(Mvc.Post<CajaController>("Create", new { transaccion = 4, ID = (string)c["UltimoValor"], consecutivo = (string)c["Consecutivo"], FormaPago = "E",
                                                                         socio, socio_ocurrencia = socio, periodesc_funeral = "05/2091", monto_cordoba = 25m, tc = 36.5m }));
            Assert.Equal(25m, (decimal)cobro["TOTALPAGOAF"]);
            // The receipt gets a CAJA_DETALLE line with the 25 collected.
            Assert.Equal(25, Scalar("SELECT \"CANTIDAD\"::int FROM \"CAJA_DETALLE\" WHERE \"ID_CAJA\" = {0} AND \"CONSECUTIVO\" = {1}", recibo.Item1, recibo.Item2));
            Assert.Equal("No hay ayuda funeral que recibir.", (string)sinCargo["ErrorDescripcion"]);
            // The collected 25 leaves remaining and enters current: 50000 − 25 = 49975 and 25.
            Assert.Equal(new[] { 49975m, 25m }, FondoSaldos(4));
            Anular(recibo);                                                   // period "052091": its leading zero must survive
            Assert.Equal(new[] { 50000m, 0m }, FondoSaldos(4));
            Assert.Equal("N", Texto("SELECT \"PAGADO\" FROM \"AYUDA_FUNERAL_DET\" WHERE \"SOCIO\" = {0}", socio));

            // The payout is a Retiro of transaction 4 on the deceased's member. The charges are
            // listed in helpfuneral by period and pay type.
            var entrega = Formulario(4, fallecido, "E", ("monto_cordoba", "50"), ("socio_ocurrencia", fallecido.ToString()), ("helpfuneral[0].PERIODO", "052091"), ("helpfuneral[0].TIPO_PAGO", "128"));
            var r = Json(Mvc.Run<CajaController>("POST", "Retiro", new NameValueCollection(), entrega, Admin));

            Assert.True((bool)r["Error"], (string)r["Mensaje"]);
            // The Retiro answer returns the receipt as ROC and consecu, and the charge is marked
            // applied with that ROC.
            Assert.Equal((string)r["ROC"], Texto("SELECT \"ROC\" FROM \"AYUDA_FUNERAL\" WHERE \"SOCIO\" = {0} AND \"APLICADO\" = 'S'", fallecido));
            // The 50 paid out moves the fund to 50000 − 50 = 49950 remaining and 50 current.
            Assert.Equal(new[] { 49950m, 50m }, FondoSaldos(4));
            Anular(Tuple.Create((string)r["ROC"], (string)r["consecu"]));
            Assert.Equal(new[] { 50000m, 0m }, FondoSaldos(4));
            Assert.Equal("N", Texto("SELECT \"APLICADO\" FROM \"AYUDA_FUNERAL\" WHERE \"SOCIO\" = {0}", fallecido));
        }

        [Fact]
        public void Quick_cash_disbursement_marks_the_loan_disbursed_and_its_annulment_gives_back_loan_and_fund()
        {
            int socio = Socio(129, "05");
            // A quick-cash loan, type 3, not yet disbursed. Fund 6 holds 10000.
            int prestamo = Prestamo(socio, 129, tipo: 3, desembolso: "N");
            Fondo(6, restante: 10000m, actual: 0m);

            // GetPrestamosCaja is posted the member as text here, and the undisbursed loan is
            // listed.
            var lista = JArray.FromObject(((JsonResult)Mvc.Post<CajaController>("GetPrestamosCaja", new { socio = socio.ToString() })).Data);
            // Transaction 14 disburses it: 200 dollars leave fund 6, giving 10000 − 200 = 9800.
            var r = Json(Mvc.Run<CajaController>("POST", "Retiro", new NameValueCollection(),
                Formulario(14, socio, "E", ("prestamo", prestamo.ToString()), ("cant_cuotas", "2"), ("monto_dolar", "200")), Admin));

            Assert.Equal(prestamo, (int)lista.Single()["Value"]);
            Assert.True((bool)r["Error"], (string)r["Mensaje"]);
            Assert.Equal(new[] { 9800m, 200m }, FondoSaldos(6));
            Anular(Tuple.Create((string)r["ROC"], (string)r["consecu"]));
            // The annulment puts the loan back to not disbursed.
            Assert.Equal("N", Texto("SELECT \"DESEMBOLSO\" FROM \"PRESTAMO\" WHERE \"ID\" = {0}", prestamo));
            Assert.Equal(new[] { 10000m, 0m }, FondoSaldos(6));
        }

        [Fact]
        public void Contribution_withdrawal_up_to_what_was_paid_less_what_was_withdrawn_moves_the_fund_and_its_annulment_restores_the_withdrawals_and_the_fund()
        {
            int socio = Socio(130, "05");
            int aportacion = Scalar("SELECT \"ID\" FROM \"APORTACION\" WHERE \"SOCIO\" = {0}", socio);
            // One paid contribution instalment of 300.
            Sql("INSERT INTO \"APORTACION_DETALLE\" (\"ID\", \"APORTACION\", \"CUOTA\", \"MONTO\", \"FECHA_TRANSACCION\", \"ANIO\", \"PERIODO\", \"TIPO_PAGO\", \"PAGADO\") " +
                "VALUES (5000000 + {0} * 10 + 1, {0}, 1, 300, now(), 2091, '052091', 130, 'S')", aportacion);
            Fondo(3, restante: 100000m, actual: 0m);

            // 301 is over the 300 paid and is refused. 120 is accepted and added to RETIROS.
            var demasiado = Json(Mvc.Run<CajaController>("POST", "Retiro", new NameValueCollection(), Formulario(17, socio, "E", ("aportacion", aportacion.ToString()), ("monto_cordoba", "301")), Admin));
            var r = Json(Mvc.Run<CajaController>("POST", "Retiro", new NameValueCollection(), Formulario(17, socio, "E", ("aportacion", aportacion.ToString()), ("monto_cordoba", "120")), Admin));

            Assert.StartsWith("El monto es mayor que el total de aportacion del socio:300", (string)demasiado["Mensaje"]);
            Assert.True((bool)r["Error"], (string)r["Mensaje"]);
            Assert.Equal(120, Scalar("SELECT \"RETIROS\"::int FROM \"APORTACION\" WHERE \"ID\" = {0}", aportacion));
            Assert.Equal(new[] { 99880m, 120m }, FondoSaldos(3));
            // After the 120, 181 exceeds what is left, 300 − 120 = 180.
            var resto = Json(Mvc.Run<CajaController>("POST", "Retiro", new NameValueCollection(), Formulario(17, socio, "E", ("aportacion", aportacion.ToString()), ("monto_cordoba", "181")), Admin));
            Assert.StartsWith("El monto es mayor que el total de aportacion del socio:", (string)resto["Mensaje"]);
            Anular(Tuple.Create((string)r["ROC"], (string)r["consecu"]));
            Assert.Equal(0, Scalar("SELECT \"RETIROS\"::int FROM \"APORTACION\" WHERE \"ID\" = {0}", aportacion));
            Assert.Equal(new[] { 100000m, 0m }, FondoSaldos(3));
        }

        [Fact]
        public void Savings_withdrawal_only_by_applying_savings_up_to_90_percent_of_the_balance_it_lowers_and_its_annulment_deposits_it_back()
        {
            int socio = Socio(131, "05", ahorro: 1000m);

            // Savings withdrawal (transaction 9) accepts only the savings application form (AA),
            // so cash is refused.
            var efectivo = Json(Mvc.Run<CajaController>("POST", "Retiro", new NameValueCollection(), Formulario(9, socio, "E", ("monto_dolar", "100")), Admin));
            var r = Json(Mvc.Run<CajaController>("POST", "Retiro", new NameValueCollection(), Formulario(9, socio, "AA", ("monto_dolar", "100")), Admin));
            // After the 100 the balance is 900, whose 90 % is 810, so 811 is refused.
            var demasiado = Json(Mvc.Run<CajaController>("POST", "Retiro", new NameValueCollection(), Formulario(9, socio, "AA", ("monto_dolar", "811")), Admin));

            Assert.Equal("Solo la forma de pago Aplicación de ahorro, aplic a aesta transacción", (string)efectivo["Mensaje"]);
            Assert.StartsWith("El monto maximo a retirar solo cubre el 90% de sus ahorros", (string)demasiado["Mensaje"]);
            Assert.True((bool)r["Error"], (string)r["Mensaje"]);
            Assert.Equal(900, Scalar("SELECT \"SALDO_ACTUAL\"::int FROM \"AHORRO\" WHERE \"SOCIO\" = {0}", socio));
            Anular(Tuple.Create((string)r["ROC"], (string)r["consecu"]));
            Assert.Equal(1000, Scalar("SELECT \"SALDO_ACTUAL\"::int FROM \"AHORRO\" WHERE \"SOCIO\" = {0}", socio));
            Assert.Equal("S:100.0000,E:100.0000", Texto("SELECT string_agg(d.\"TRANSACCION\" || ':' || d.\"MONTO\", ',' ORDER BY d.\"ID\") FROM \"AHORRO_DETALLE\" d JOIN \"AHORRO\" a ON a.\"ID\" = d.\"AHORRO\" WHERE a.\"SOCIO\" = {0}", socio));
        }

        [Fact]
        public void Annulment_is_refused_twice_and_in_a_closed_period()
        {
            // Period 07 of pay type 132 holds today.
            int socio = Socio(132, "07");
            var recibo = Create(new { transaccion = 7, FormaPago = "D", minuta = "M-132", socio, monto_dolar = 10m, tc = 36.5m });
            // This second receipt is annulled only after the period is closed.
            var cerrado = Create(new { transaccion = 7, FormaPago = "D", minuta = "M-132", socio, monto_dolar = 20m, tc = 36.5m });
            Anular(recibo);

            // Delete on an already annulled receipt returns a view with the message instead of
            // redirecting.
            var dosVeces = (ViewResult)Mvc.Post<CajaController>("Delete", new { id = recibo.Item1, CONSECUTIVO = recibo.Item2 });
            // Once this pay type's period is closed, annulling the other receipt is refused and it
            // stays not annulled.
            Sql("UPDATE \"PERIODO\" SET \"ESTADO\" = 'C' WHERE \"ID\" = '072091' AND \"TIPO_PAGO\" = 132");
            var enCerrado = (ViewResult)Mvc.Post<CajaController>("Delete", new { id = cerrado.Item1, CONSECUTIVO = cerrado.Item2 });

            Assert.Equal("Este Roc ya esta Anulado", (string)dosVeces.ViewData["Message"]);
            Assert.Equal("El periodo se encuentra Cerrado", (string)enCerrado.ViewData["Message"]);
            Assert.Equal("N", Texto("SELECT \"ANULADA\" FROM \"CAJA\" WHERE \"ID\" = {0} AND \"CONSECUTIVO\" = {1}", cerrado.Item1, cerrado.Item2));
        }

        [Fact]
        public void A_closed_period_of_another_pay_type_with_the_same_ID_refuses_neither_the_annulment_nor_the_funeral_aid_amount()
        {
            // Pay type 136 gets period 082091, which is then closed, while pay type 137 has an
            // open period with the same ID.
            Socio(136, "08");
            Sql("UPDATE \"PERIODO\" SET \"ESTADO\" = 'C' WHERE \"ID\" = '082091' AND \"TIPO_PAGO\" = 136");
            int socio = Socio(137, "08");
            var recibo = Create(new { transaccion = 7, FormaPago = "D", minuta = "M-137", socio, monto_dolar = 10m, tc = 36.5m });

            // Anular asserts the redirect and ANULADA S, so the other pay type's closed period
            // must not count.
            Anular(recibo);
            // Without a charge the amount call answers with the no-aid message under M, not a
            // closed-period refusal.
            var funeral = Json(Mvc.Post<CajaController>("GetMontoAyudaFuneral", new { socio, periodo = "08/2091", socio_ocur = socio }));
            Assert.Equal("No hay ayuda funeral que recibir.", (string)funeral["M"]);
        }

        // ---- data helpers (plain SQL, values as parameters) ----

        /// <summary>A member of a pay type of its own, with period NN/2091 of that pay type holding today (none if numero is null).</summary>
        private static int Socio(int tipoPago, string numero, decimal ahorro = 0m)
        {
            Sql("INSERT INTO \"TIPO_PAGO\" (\"ID\", \"DESCRIPCION\", \"DIAS\") VALUES ({0}, 'Catorcenal caja ' || {0}, 14) ON CONFLICT DO NOTHING", tipoPago);
            // The period ID is the number plus 2091. The period is open and runs from three days
            // before today to three after, so today falls inside it.
            if (numero != null)
                Sql("INSERT INTO \"PERIODO\" (\"ID\", \"TIPO_PAGO\", \"NUMERO\", \"YEAR\", \"FECHA_DESDE\", \"FECHA_HASTA\", \"FECHA_PAGO\", \"ESTADO\", \"DESCRIPCION\") " +
                    "VALUES ({0} || '2091', {1}, {0}, '2091', current_date - 3, current_date + 3, current_date + 5, 'A', 'PP.' || {0} || '/2091')", numero, tipoPago);
            // The joining date lies far back, and the employee number and name are built from the
            // pay type.
            int socio = Scalar("INSERT INTO \"PERSONA\" (\"NO_EMPLEADO\", \"NOMBRES\", \"FECHA_INGRESO\", \"CUOTA_AHORRO\", \"SALARIO\", \"TIPO_PAGO\", \"AGENCIA\") " +
                "VALUES ('C-' || {0}, 'Socio de caja ' || {0}, '2015-01-01', 20, 1000, {0}, 1) RETURNING \"ID\"", tipoPago);
            // This sets the balance of the member's AHORRO row. The update adds no row if the
            // insert produced none.
            Sql("UPDATE \"AHORRO\" SET \"SALDO_ACTUAL\" = {0} WHERE \"SOCIO\" = {1}", ahorro, socio);
            return socio;
        }

        private static int Prestamo(int socio, int tipoPago, int tipo, string desembolso)
        {
            // A loan for 300 with a total of 330 over 3 instalments, in state 6. desembolso says
            // whether it is already disbursed.
            return Scalar("INSERT INTO \"PRESTAMO\" (\"SOCIO\", \"TIPO_PRESTAMO\", \"FECHA_INICIO\", \"FECHA_FIN\", \"FECHA_PAGO\", \"MONTO\", \"PLAZO\", \"MONEDA\", \"REFERENCIA\", " +
                "\"ESTADO\", \"INTERES_PRINCIPAL\", \"TASA_INTERES\", \"TOTAL\", \"TIPO_PAGO\", \"DESEMBOLSO\", \"RETIRO\") " +
                "VALUES ({0}, {2}, current_date, current_date, current_date, 300, 3, 1, 1, 6, 0, 1, 330, {1}, {3}, 'N') RETURNING \"ID\"", socio, tipoPago, tipo, desembolso);
        }

        private static int Cuota(int prestamo, int n)
        {
            // Instalment n is 110 (100 principal + 10 interest), due 14 × n days from today and
            // unpaid. Its ID is 5000000 + loan × 10 + n, distinct while n stays below 10.
            return Scalar("INSERT INTO \"PRESTAMO_DETALLE\" (\"ID\", \"PRESTAMO\", \"FECHA\", \"CANT_CUOTA\", \"CUOTA\", \"AMORTIZACION\", \"INTERES\", \"SALDO_PRINCIPAL\", \"PAGADA\", \"APLICA_INTERES\") " +
                "VALUES (5000000 + {0} * 10 + {1}, {0}, current_date + 14 * {1}, {1}, 110, 100, 10, 0, 'N', true) RETURNING \"ID\"", prestamo, n);
        }

        private static void Fondo(int fondo, decimal restante, decimal actual)
        {
            // Sets both balances of a shared fund row directly.
            Sql("UPDATE \"TIPO_FONDO\" SET \"SALDO_RESTANTE\" = {0}, \"SALDO_ACTUAL\" = {1} WHERE \"ID\" = {2}", restante, actual, fondo);
        }

        private static decimal[] FondoSaldos(int fondo)
        {
            using (var db = new QuadeVanEntities())
            {
                var f = db.TIPO_FONDO.Single(t => t.ID == fondo);
                // Remaining comes first and current second. Both are nullable columns, and .Value
                // expects them set.
                return new[] { f.SALDO_RESTANTE.Value, f.SALDO_ACTUAL.Value };
            }
        }

        private static string Texto(string sql, params object[] args)
        {
            using (var db = new QuadeVanEntities())
                return db.Database.SqlQuery<string>(sql, args).Single();
        }

        /// <summary>The receipt's sequence as the forms take it from GetConsecutivo.</summary>
        private static JObject Consecutivo(int transaccion)
        {
            // The answer carries UltimoValor, the next receipt ID, and Consecutivo.
            return Json(Mvc.Post<CajaController>("GetConsecutivo", new { transaccion }));
        }

        /// <summary>A cash-in receipt that must be saved; its ID and CONSECUTIVO.</summary>
        private static Tuple<string, string> Create(object campos)
        {
            var form = new NameValueCollection();
            // Each property becomes a form field, formatted with the invariant culture so decimals
            // post with a dot.
            foreach (var p in campos.GetType().GetProperties())
                form[p.Name] = Convert.ToString(p.GetValue(campos), System.Globalization.CultureInfo.InvariantCulture);
            var consecutivo = Consecutivo(int.Parse(form["transaccion"]));
            // An ID given in the fields takes precedence over the fresh one.
            form["ID"] = form["ID"] ?? (string)consecutivo["UltimoValor"];
            form["consecutivo"] = (string)consecutivo["Consecutivo"];
            var r = Json(Mvc.Run<CajaController>("POST", "Create", new NameValueCollection(), form, Admin));
            // Error true is the success signal, and on failure the description is shown.
            Assert.True((bool)r["Error"], (string)r["ErrorDescripcion"]);
            return Tuple.Create((string)r["SolicitudTraccionCaja"], (string)r["consecutivo"]);
        }

        private static object Compra(int socio, string formaPago)
        {
            // Buying currency is transaction 1: 100 dollars at 36.5 makes 3650 córdobas, all given
            // as cantR.
            var consecutivo = Consecutivo(1);
            return new { transaccion = 1, ID = (string)consecutivo["UltimoValor"], consecutivo = (string)consecutivo["Consecutivo"], FormaPago = formaPago,
                         socio, tc = 36.5m, monto_dolar = 100m, monto_cordoba = 3650m, cantR = 3650m, cantE = 0m };
        }

        /// <summary>The cash-out form: transaction, its receipt number, member and payment form, plus the fields given.</summary>
        private static NameValueCollection Formulario(int transaccion, int socio, string formaPago, params (string, string)[] campos)
        {
            var consecutivo = Consecutivo(transaccion);
            // Every form uses the exchange rate 36.5.
            var form = new NameValueCollection { { "transaccion", transaccion.ToString() }, { "ID", (string)consecutivo["UltimoValor"] },
                { "consecutivo", (string)consecutivo["Consecutivo"] }, { "socio", socio.ToString() }, { "FormaPago", formaPago }, { "tc", "36.5" } };
            // Fields passed in replace the defaults of the same name.
            foreach (var c in campos) form[c.Item1] = c.Item2;
            return form;
        }

        private static void Anular(Tuple<string, string> recibo)
        {
            // Delete redirects to Index when the annulment is done.
            var r = Mvc.Post<CajaController>("Delete", new { id = recibo.Item1, CONSECUTIVO = recibo.Item2 });
            Assert.Equal("Index", ((RedirectToRouteResult)r).RouteValues["action"]);
            Assert.Equal("S", Texto("SELECT \"ANULADA\" FROM \"CAJA\" WHERE \"ID\" = {0} AND \"CONSECUTIVO\" = {1}", recibo.Item1, recibo.Item2));
        }
    }
}
