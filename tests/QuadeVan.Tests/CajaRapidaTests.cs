/*
 * Exercises CajaRapidaController's quick-cash actions: the loan availability simulation, loan
 * application, savings withdrawal, a membership loan, and create/show/edit/delete of cash records.
 * Each test uses a pay type set up by TipoPago, with PERIODO rows and members inserted by plain
 * SQL. Credito builds the fields shared by the loan and withdrawal actions, with a fixed salary of
 * 1200 and savings instalment of 25. The capacity figures in the assertions follow from those two
 * numbers. Answers are checked in the JSON, then in the loan tables, in CajaController's list of
 * loans to disburse and in the payroll function fnPlanilla_Cuotas.
 */
using System;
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
    /// The quick-cash jobs of CajaRapidaController. Each test uses a pay type of its own (131 to 135, 14 days, 2 %
    /// per instalment for loan type 3, 3 % for 131) with its own periods, and members of its own.
    /// </summary>
    public class CajaRapidaTests
    {
        [Fact]
        public void Availability_simulation_reports_the_members_figures_and_saves_the_schedule_with_its_rate()
        {
            // This creates pay type 131 and its loan config row at 2 %. The next line raises that
            // row to 3, so the rate seen below proves this pay type's row is used.
            TipoPago(131);
            Sql("UPDATE \"PRESTAMO_CONFIG\" SET \"INTERES\" = 3 WHERE \"ID\" = 131");   // other than the 2 % of pay type 1's row
            // The period ID is the number followed by the year, the same text as the posted
            // periodo 012131.
            Periodo("01", 131, new DateTime(2131, 1, 1), new DateTime(2131, 1, 14));
            // The member joined six months ago and has 800 in savings.
            int socio = Socio(131, 6, ahorro: 800m);

            var r = Json(Post<CajaRapidaController>("Disponibilidad_Credito", Credito(socio, 131, "012131", 1000m, 5)));

            Assert.True((bool)r["result"], (string)r["mensaje"]);
            // Savings and right are both 800 under 1x1. Capacity is 40 % of 1200 less the 25
            // savings instalment, 480 − 25 = 455. The instalment is level at 3 %: 1000 × 0.03 / (1
            // − 1.03^−5) ≈ 218.3546.
            Assert.Equal(new object[] { 800d, 800d, 1200 * 0.4 - 25, 5, 218.3546 },
                new object[] { (double)r["ahorros"], (double)r["derecho"], (double)r["capacidad"], (int)r["cuotas"], (double)r["cuota"] });
            using (var db = new QuadeVanEntities())
            {
                int prestamo = (int)r["prestamo"];
                // The simulation saves a temporary loan whose detail rows hold the schedule.
                var temp = db.PRESTAMO_TEMP.Include("PRESTAMO_DETALLE_TEMP").Single(p => p.ID == prestamo);
                var fechas = temp.PRESTAMO_DETALLE_TEMP.OrderBy(d => d.CANT_CUOTA).Select(d => d.FECHA).ToArray();
                // The first due date is fourteen days after the chosen period's end, each next one
                // fourteen days later. The loan's start and end are the first and fifth dates.
                Assert.Equal(Enumerable.Range(0, 5).Select(n => new DateTime(2131, 1, 28).AddDays(14 * n)), fechas);
                Assert.Equal(new[] { fechas[0], fechas[4] }, new[] { temp.FECHA_INICIO, temp.FECHA_FIN });
                // The temporary loan stores the 3 % taken from the config row.
                Assert.Equal(3m, temp.TASA_INTERES);
            }
        }

        [Fact]
        public void Quick_loans_need_seniority_for_the_chosen_right_and_stay_under_2000()
        {
            TipoPago(132);
            Periodo("01", 132, new DateTime(2132, 1, 1), new DateTime(2132, 1, 14));
            // nuevo joined one month ago and antiguo forty months ago, both with 500 in savings.
            int nuevo = Socio(132, 1, ahorro: 500m), antiguo = Socio(132, 40, ahorro: 500m);

            var sinAntiguedad = Json(Post<CajaRapidaController>("Disponibilidad_Credito", Credito(nuevo, 132, "012132", 300m, 3)));
            // The forty-month member is refused under 1x1 yet accepted under 2x1 below, so each
            // right has its own seniority rule.
            var otroDerecho = Json(Post<CajaRapidaController>("Aplicar_Credito", Credito(antiguo, 132, "012132", 300m, 3)));
            // Under 2x1 the seniority passes, so 2000 reaches the maximum-amount check and is
            // refused.
            var dosMil = Json(Post<CajaRapidaController>("Aplicar_Credito", Credito(antiguo, 132, "012132", 2000m, 3, "2x1")));
            var dosPorUno = Json(Post<CajaRapidaController>("Disponibilidad_Credito", Credito(antiguo, 132, "012132", 300m, 3, "2x1")));

            Assert.Equal("El socio no tiene la antiguedad suficiente para este prestamo", (string)sinAntiguedad["mensaje"]);
            Assert.Equal("El socio no tiene la antiguedad suficiente para este prestamo", (string)otroDerecho["mensaje"]);
            Assert.StartsWith("El monto máximo", (string)dosMil["mensaje"]);
            // No call in this test saved a PRESTAMO row for the senior member.
            Assert.Equal(0, Scalar("SELECT count(*)::int FROM \"PRESTAMO\" WHERE \"SOCIO\" = {0}", antiguo));
            // Under 2x1 the right is twice the 500 in savings, i.e. 1000.
            Assert.Equal(1000d, (double)dosPorUno["derecho"]);
        }

        [Fact]
        public void Registered_quick_loan_is_offered_for_disbursement_and_deducted_by_payroll()
        {
            // Three consecutive periods: a loan applied in period 01 is expected in payroll for
            // periods 02 and 03.
            TipoPago(133);
            Periodo("01", 133, new DateTime(2133, 1, 1), new DateTime(2133, 1, 14));
            Periodo("02", 133, new DateTime(2133, 1, 15), new DateTime(2133, 1, 28));
            Periodo("03", 133, new DateTime(2133, 1, 29), new DateTime(2133, 2, 11));
            int socio = Socio(133, 6, ahorro: 800m);

            // Aplicar_Credito saves a real PRESTAMO, not a temporary one, for 600 in two
            // instalments.
            var r = Json(Post<CajaRapidaController>("Aplicar_Credito", Credito(socio, 133, "012133", 600m, 2)));

            Assert.True((bool)r["result"], (string)r["mensaje"]);
            int prestamo = (int)r["prestamo"];
            // GetPrestamosCaja lists loans awaiting disbursement at the desk as items whose Value
            // is the loan ID. The new loan must be the only one.
            var caja = JArray.FromObject(((JsonResult)Post<CajaController>("GetPrestamosCaja", new { socio })).Data);
            Assert.Equal(prestamo, (int)caja.Single()["Value"]);
            // Each of the two instalments appears once in the payroll function's rows, one in
            // period 02 and one in 03.
            Assert.Equal(2, Scalar("SELECT count(*)::int FROM \"fnPlanilla_Cuotas\"(133, 3) WHERE \"PRESTAMO\" = {0} AND \"PERIODOS\" IN ('022133', '032133')", prestamo));
        }

        [Fact]
        public void Savings_withdrawal_is_one_instalment_of_the_computed_amount()
        {
            TipoPago(134);
            Periodo("01", 134, new DateTime(2134, 1, 1), new DateTime(2134, 1, 14));
            // The member has 1000 in savings and no loans.
            int socio = Socio(134, 6, ahorro: 1000m);

            // The calculation posts a zero amount and term. The application then posts 882, the
            // figure checked below.
            var calculo = Json(Post<CajaRapidaController>("Calcular_Retiro", Credito(socio, 134, "012134", 0m, 0)));
            var retiro = Json(Post<CajaRapidaController>("Aplicacion_Retiro", Credito(socio, 134, "012134", 882m, 0)));

            Assert.Equal(900 * 0.98, (double)calculo["amortizacion"], 6);     // 90 % of savings without loans, less 2 % commission
            Assert.True((bool)retiro["result"], (string)retiro["mensaje"]);
            Assert.Equal(1, (int)calculo["cuotas"]);
            Assert.Equal(1, (int)retiro["cuotas"]);
            using (var db = new QuadeVanEntities())
            {
                int prestamo = (int)retiro["prestamo"];
                var p = db.PRESTAMO.Include("PRESTAMO_DETALLE").Single(x => x.ID == prestamo);
                // The withdrawal is stored as a PRESTAMO flagged RETIRO S and DESEMBOLSO N, with
                // deduction type 1 and one detail row that leaves no principal balance.
                Assert.Equal(new object[] { "S", "N", 1, 1, 0m }, new object[] { p.RETIRO, p.DESEMBOLSO, p.TIPO_DEDUCCION, p.PRESTAMO_DETALLE.Count, p.PRESTAMO_DETALLE.Single().SALDO_PRINCIPAL });
            }
        }

        [Fact]
        public void Membership_loan_is_disbursed_only_when_saved_and_ends_on_its_last_instalment()
        {
            TipoPago(135);
            Periodo("01", 135, new DateTime(2135, 1, 1), new DateTime(2135, 1, 14));
            int socio = Socio(135, 6, ahorro: 100m);

            // This asks for three instalments of a 300 membership loan with a reason. The next
            // call asks for one instalment of 100 with no reason.
            var tres = Json(Post<CajaRapidaController>("Calcular_MembresiaPricesmart", new { Socio = socio, Cuota = 3, Monto = 300m, Razon = "2135", Periodo = "01/2135" }));
            var una = Json(Post<CajaRapidaController>("Calcular_MembresiaPricesmart", new { Socio = socio, Cuota = 1, Monto = 100m, Razon = "", Periodo = "01/2135" }));
            // An amount of 1e15 makes the insert fail. The action answers with result false and
            // its error message.
            var excesivo = Json(Post<CajaRapidaController>("Calcular_MembresiaPricesmart", new { Socio = socio, Cuota = 2, Monto = 1e15m, Razon = "", Periodo = "01/2135" }));

            Assert.True((bool)tres["result"], (string)tres["mensaje"]);
            Assert.False((bool)excesivo["result"]);
            Assert.StartsWith("Error al insertar los datos", (string)excesivo["mensaje"]);
            using (var db = new QuadeVanEntities())
            {
                int idTres = (int)tres["prestamo"], idUna = (int)una["prestamo"];
                // Both saved membership loans have a DESEMBOLSO row.
                Assert.Equal(new[] { idTres, idUna }, db.DESEMBOLSO.Where(d => d.PRESTAMO == idTres || d.PRESTAMO == idUna).Select(d => d.PRESTAMO).OrderBy(d => d).ToArray());
                var p = db.PRESTAMO.Single(x => x.ID == idUna);
                // With one instalment the loan starts and ends on the same day, the day after
                // period 01 ends.
                Assert.Equal(new DateTime(2135, 1, 15), p.FECHA_INICIO);
                Assert.Equal(p.FECHA_INICIO, p.FECHA_FIN);
            }
        }

        [Fact]
        public void Cash_records_are_created_shown_edited_and_deleted_by_id_and_consecutive()
        {
            // This reuses pay type 131 from the simulation test. TipoPago's inserts ignore
            // conflicts, so either test may run first.
            TipoPago(131);
            int socio = Socio(131, 6, ahorro: 0m);
            // The cash record's ID is built from the member ID so it stays distinct.
            string id = "CR" + socio;
            var campos = new { ID = id, CONSECUTIVO = "CR13", TIPO = "R", TRANSACCION = 14, FONDO = 6, SOCIO = socio, TIPO_CAMBIO = 1m, CORDOBA = 0m, DOLAR = 900m, ANULADA = "N", FECHA_TRANSACCION = new DateTime(2026, 12, 13) };

            var creado = Post<CajaRapidaController>("Create", campos);
            // A non-numeric DOLAR fails binding, so Create returns its view again. The PARENTESCO
            // SelectList in ViewData shows the form lists were refilled.
            var invalido = (ViewResult)Post<CajaRapidaController>("Create", new { ID = id, CONSECUTIVO = "CR14", TRANSACCION = 14, FONDO = 6, DOLAR = "diez" });
            // Details, Edit and Delete find the record by id and consecutivo together.
            var detalle = (ViewResult)Get<CajaRapidaController>("Details", new { id, consecutivo = "CR13" });
            var edicion = (ViewResult)Get<CajaRapidaController>("Edit", new { id, consecutivo = "CR13" });
            Post<CajaRapidaController>("Edit", new { ID = id, CONSECUTIVO = "CR13", TIPO = "R", TRANSACCION = 14, FONDO = 6, SOCIO = socio, TIPO_CAMBIO = 1m, CORDOBA = 0m, DOLAR = 950m, ANULADA = "N", FECHA_TRANSACCION = new DateTime(2026, 12, 13) });
            // Values are copied out while the context is open, before the record is deleted.
            string tipo = null; decimal dolar = 0m;
            using (var db = new QuadeVanEntities())
            {
                var c = db.CAJA.Single(x => x.ID == id);
                tipo = c.TIPO; dolar = c.DOLAR;
            }
            var borrar = (ViewResult)Get<CajaRapidaController>("Delete", new { id, consecutivo = "CR13" });
            // POST Delete takes id and consecutivo from the query string.
            Post<CajaRapidaController>("Delete", query: new { id, consecutivo = "CR13" });

            Assert.IsType<RedirectToRouteResult>(creado);
            Assert.IsType<SelectList>(invalido.ViewData["PARENTESCO"]);
            Assert.Equal(new object[] { "CR13", "CR13", "CR13" }, new object[] { ((CAJA)detalle.Model).CONSECUTIVO, ((CAJA)edicion.Model).CONSECUTIVO, ((CAJA)borrar.Model).CONSECUTIVO });
            Assert.Equal(new object[] { "R", 950m }, new object[] { tipo, dolar });
            Assert.Equal(0, Scalar("SELECT count(*)::int FROM \"CAJA\" WHERE \"ID\" = {0}", id));
        }

        // ---- data helpers (plain SQL, values as parameters) ----

        private static object Credito(int socio, int tipoPago, string periodo, decimal monto, int plazo, string derecho = "1x1")
        {
            // Loan type 3 with the given pay type selects that pay type's PRESTAMO_CONFIG row.
            // Salary and savings instalment feed the capacity figure, and derecho defaults to 1x1.
            return new { Socio = socio, Salario = 1200m, Cuota_Ahorro = 25m, TipoPago = tipoPago, TipoPrestamo = 3, derecho, periodo, Monto_solicitado = monto, plazo, TIPO_DEDUCCION = 1 };
        }

        private static void TipoPago(int id)
        {
            // ON CONFLICT DO NOTHING lets any test call this for a pay type that already exists.
            Sql("INSERT INTO \"TIPO_PAGO\" (\"ID\", \"DESCRIPCION\", \"DIAS\") VALUES ({0}, 'Catorcenal prueba ' || {0}, 14) ON CONFLICT DO NOTHING", id);
            // The config row shares the pay type's ID: loan type 3, 2 % interest, terms 1 to 10
            // and 26 instalments a year.
            Sql("INSERT INTO \"PRESTAMO_CONFIG\" (\"ID\", \"TIPO_PRESTAMO\", \"TIPO_PAGO\", \"INTERES\", \"PLAZO_MINIMO\", \"PLAZO_MAXIMO\", \"CUOTA_X_YEAR\") " +
                "VALUES ({0}, 3, {0}, 2, 1, 10, 26) ON CONFLICT DO NOTHING", id);
        }

        private static void Periodo(string numero, int tipoPago, DateTime desde, DateTime hasta)
        {
            // The ID is the number followed by the four-digit year. The payment date equals the
            // end date, and the period is open (A).
            Sql("INSERT INTO \"PERIODO\" (\"ID\", \"TIPO_PAGO\", \"NUMERO\", \"YEAR\", \"FECHA_DESDE\", \"FECHA_HASTA\", \"FECHA_PAGO\", \"ESTADO\") " +
                "VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {5}, 'A')", numero + desde.Year, tipoPago, numero, desde.Year.ToString(), desde, hasta);
        }

        /// <summary>A member of the pay type who joined the given number of months ago, with that savings balance.</summary>
        private static int Socio(int tipoPago, int meses, decimal ahorro)
        {
            // The joining date is today less meses months, so seniority is measured from the day
            // the tests run. Employee number and name are built from the pay type.
            int socio = Scalar("INSERT INTO \"PERSONA\" (\"NO_EMPLEADO\", \"NOMBRES\", \"FECHA_INGRESO\", \"CUOTA_AHORRO\", \"SALARIO\", \"TIPO_PAGO\", \"AGENCIA\") " +
                "VALUES ('E-' || {0}, 'Socio de caja rápida ' || {0}, {1}, 25, 1200, {0}, 1) RETURNING \"ID\"", tipoPago, DateTime.Today.AddMonths(-meses));
            // This sets the balance of the member's AHORRO row. The update adds no row if the
            // insert produced none.
            Sql("UPDATE \"AHORRO\" SET \"SALDO_ACTUAL\" = {0} WHERE \"SOCIO\" = {1}", ahorro, socio);
            return socio;
        }
    }
}
