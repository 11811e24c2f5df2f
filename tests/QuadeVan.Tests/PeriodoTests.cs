/*
 * Exercises PeriodoController's Create, Edit, Delete and UpdatePeriodo actions in-process through
 * Mvc, then checks the PERIODO table directly. A period's key is the pair (ID, TIPO_PAGO), and its
 * ID is the two-digit NUMERO followed by the four-digit YEAR, e.g. "032083". The Periodo helper
 * and the Sql inserts put rows in place without going through the controller, including the
 * PLANILLA rows that make a period count as used.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Controllers;
using QuadeVan.Models;
using QuadeVan.Models.ViewModels;
using Xunit;

namespace QuadeVan.Tests
{
    using static Db;
    using static Mvc;

    /// <summary>
    /// Pay periods through PeriodoController. Each test works on a year of its own (2081..2085), so the
    /// periods of other test classes (run in parallel on the same database) never get in the way.
    /// </summary>
    public class PeriodoTests
    {
        [Fact]
        public void Create_generates_the_26_biweekly_periods_of_the_year_and_refuses_a_second_generation()
        {
            // The first period of TIPO_PAGO 1 is posted, and the controller generates the rest of
            // the year from it.
            var primero = new { ID = "012081", NUMERO = "01", YEAR = "2081", TIPO_PAGO = 1, ESTADO = "A", DESCRIPCION = "PP.01/2081",
                FECHA_DESDE = new DateTime(2081, 1, 1), FECHA_HASTA = new DateTime(2081, 1, 14), FECHA_PAGO = new DateTime(2081, 1, 12) };

            var r = Json(Mvc.Post<PeriodoController>("Create", primero));

            Assert.True((bool)r["success"]);
            using (var db = new QuadeVanEntities())
            {
                var periodos = db.PERIODO.Where(p => p.YEAR == "2081" && p.TIPO_PAGO == 1).OrderBy(p => p.ID).ToList();
                Assert.Equal(26, periodos.Count);
                var p2 = periodos[1];
                // The second period starts the day after the first ends and lasts 14 days, from 15
                // to 28 January. Its pay date is the first one's moved 14 days, 12 + 14 = 26.
                // USUARIO_CREACION is the Admin principal's name.
                Assert.Equal(new object[] { "022081", "02", new DateTime(2081, 1, 15), new DateTime(2081, 1, 28), new DateTime(2081, 1, 26), "PP.02/2081 a pagar el 26/01/2081", "admin" },
                    new object[] { p2.ID, p2.NUMERO, p2.FECHA_DESDE, p2.FECHA_HASTA, p2.FECHA_PAGO, p2.DESCRIPCION, p2.USUARIO_CREACION });
                // 26 periods of 14 days cover 364 days, so starting on 1 January the last one ends
                // on 30 December 2081.
                Assert.Equal(new DateTime(2081, 12, 30), periodos[25].FECHA_HASTA);
            }

            // Posting the same first period again is refused because the year already has periods,
            // and the message names the year.
            r = Json(Mvc.Post<PeriodoController>("Create", primero));

            Assert.False((bool)r["success"]);
            Assert.Equal("Ya existen periodos con el año 2081", (string)r["message"]);
        }

        [Fact]
        public void Create_of_a_semimonthly_year_splits_each_month_at_the_15th()
        {
            var r = Json(Mvc.Post<PeriodoController>("Create", new { ID = "012082", NUMERO = "01", YEAR = "2082", TIPO_PAGO = 2, ESTADO = "A",
                FECHA_DESDE = new DateTime(2082, 1, 1), FECHA_HASTA = new DateTime(2082, 1, 15), FECHA_PAGO = new DateTime(2082, 1, 15) }));

            Assert.True((bool)r["success"]);
            using (var db = new QuadeVanEntities())
            {
                var periodos = db.PERIODO.Where(p => p.YEAR == "2082" && p.TIPO_PAGO == 2).OrderBy(p => p.ID).ToList();
                // Two periods a month for 12 months give 24.
                Assert.Equal(24, periodos.Count);
                // These are periods 2 to 4. Each second half runs from the 16th to the month's
                // last day, which is 31 January and, in 2082 (not a leap year), 28 February. The
                // first half runs from the 1st to the 15th.
                Assert.Equal(new[] { new DateTime(2082, 1, 16), new DateTime(2082, 1, 31), new DateTime(2082, 2, 1), new DateTime(2082, 2, 15), new DateTime(2082, 2, 16), new DateTime(2082, 2, 28) },
                    periodos.Skip(1).Take(3).SelectMany(p => new[] { p.FECHA_DESDE, p.FECHA_HASTA }));
                // The last period's pay date is 31 December, the last day of its half.
                Assert.Equal(new DateTime(2082, 12, 31), periodos[23].FECHA_PAGO);
            }
        }

        /// <summary>
        /// Closing a period through Edit changes only the payment date, description and state, and keeps the user
        /// who created it (the edit form does not post it back).
        /// </summary>
        [Fact]
        public void Edit_closes_the_period_and_keeps_what_the_form_does_not_change()
        {
            Periodo("032083", 2, new DateTime(2083, 2, 1));
            // The model of GET Edit supplies the fields that are posted back unchanged;
            // USUARIO_CREACION is not among them.
            var form = (PeriodoViewModels)((ViewResult)Mvc.Get<PeriodoController>("Edit", new { id = "032083", tipopago = 2 })).Model;

            var r = Json(Mvc.Post<PeriodoController>("Edit", new { form.ID, TIPO_PAGO = 2, form.NUMERO, form.YEAR, form.FECHA_DESDE, form.FECHA_HASTA,
                FECHA_PAGO = new DateTime(2083, 2, 14), ESTADO = "C", DESCRIPCION = "Cerrado por prueba" }));

            Assert.True((bool)r["success"]);
            using (var db = new QuadeVanEntities())
            {
                var p = db.PERIODO.Find("032083", 2);
                // State, pay date and description changed, while NUMERO, FECHA_DESDE and the
                // creator 'creador' from the Periodo helper stayed. The modifying user is the
                // Admin principal's name.
                Assert.Equal(new object[] { "C", new DateTime(2083, 2, 14), "Cerrado por prueba", "03", new DateTime(2083, 2, 1), "creador", "admin" },
                    new object[] { p.ESTADO, p.FECHA_PAGO, p.DESCRIPCION, p.NUMERO, p.FECHA_DESDE, p.USUARIO_CREACION, p.USUARIO_MODIFICACION });
            }
            // GetPeriodos lists the periods under Data and shows ESTADO "C" as the word "Cerrado".
            var fila = Json(Mvc.Post<PeriodoController>("GetPeriodos"))["Data"].Single(d => (string)d["ID"] == "032083" && (int)d["TIPO_PAGO"] == 2);
            Assert.Equal("Cerrado", (string)fila["ESTADO"]);
        }

        /// <summary>
        /// The confirmation page and its POST find the period by its key (ID, TIPO_PAGO): the other pay type's
        /// period with the same ID stays. So does an HTTP DELETE, which also keeps a period that records use.
        /// </summary>
        [Fact]
        public void Delete_removes_the_period_of_the_given_pay_type_only()
        {
            Periodo("052084", 1, new DateTime(2084, 3, 1));
            Periodo("052084", 2, new DateTime(2084, 3, 1));

            var pagina = (ViewResult)Mvc.Get<PeriodoController>("Delete", new { id = "052084", tipopago = 2 });
            // The POST carries id and tipopago in the query string with an empty form.
            var result = Mvc.Post<PeriodoController>("Delete", query: new { id = "052084", tipopago = 2 });

            Assert.Equal(2, ((PERIODO)pagina.Model).TIPO_PAGO);
            // After deleting, the action redirects to Index.
            Assert.Equal("Index", ((RedirectToRouteResult)result).RouteValues["action"]);
            using (var db = new QuadeVanEntities())
                Assert.Equal(new[] { 1 }, db.PERIODO.Where(p => p.ID == "052084").Select(p => p.TIPO_PAGO).ToArray());

            Periodo("062084", 1, new DateTime(2084, 3, 15));
            Periodo("062084", 2, new DateTime(2084, 3, 16));
            // This PLANILLA row uses period 062084 of TIPO_PAGO 1, so that period counts as having
            // records.
            Sql("INSERT INTO \"PLANILLA\" (\"PERIODO\", \"TIPO_PAGO\", \"APLICADO\") VALUES ('062084', 1, 'S')");
            // Type 2 is sent first, then type 1. The results of the DELETE requests are ignored,
            // and only the rows left afterwards are checked.
            foreach (var tipopago in new[] { "2", "1" })
                Mvc.Run<PeriodoController>("DELETE", "Delete", new System.Collections.Specialized.NameValueCollection { { "id", "062084" }, { "tipopago", tipopago } },
                    new System.Collections.Specialized.NameValueCollection(), Admin);
            using (var db = new QuadeVanEntities())
                Assert.Equal(new[] { 1 }, db.PERIODO.Where(p => p.ID == "062084").Select(p => p.TIPO_PAGO).ToArray());
        }

        [Fact]
        public void UpdatePeriodo_refuses_a_period_in_use_and_deletes_an_unused_one_on_a_post_with_the_anti_forgery_token()
        {
            Periodo("072085", 2, new DateTime(2085, 4, 1));
            Periodo("082085", 2, new DateTime(2085, 4, 16));
            Sql("INSERT INTO \"PLANILLA\" (\"PERIODO\", \"TIPO_PAGO\", \"APLICADO\") VALUES ('072085', 2, 'S')");

            // Period 072085 has the PLANILLA row, and 082085 has none.
            var usado = Json(Mvc.Post<PeriodoController>("UpdatePeriodo", new { id = "072085", tipopago = 2 }));
            var libre = Json(Mvc.Post<PeriodoController>("UpdatePeriodo", new { id = "082085", tipopago = 2 }));

            Assert.False((bool)usado["success"]);
            Assert.Equal("El periodo no puede ser eliminado , ya tiene registros asociados", (string)usado["message"]);
            Assert.True((bool)libre["success"]);
            // Run strips the anti-forgery check, so this confirms separately that the real action
            // still demands the token.
            Assert.True(PostConToken<PeriodoController>("UpdatePeriodo"));
            using (var db = new QuadeVanEntities())
                Assert.Equal(new[] { "072085" }, db.PERIODO.Where(p => p.YEAR == "2085").Select(p => p.ID).ToArray());
        }

        /// <summary>
        /// Inserts a period in state "A" with USUARIO_CREACION 'creador'. NUMERO and YEAR are cut
        /// from the ID ("032083" gives "03" and "2083"). FECHA_HASTA and FECHA_PAGO both get desde
        /// plus 14 days through the shared {5} placeholder.
        /// </summary>
        private static void Periodo(string id, int tipoPago, DateTime desde)
        {
            Sql("INSERT INTO \"PERIODO\" (\"ID\", \"TIPO_PAGO\", \"NUMERO\", \"YEAR\", \"FECHA_DESDE\", \"FECHA_HASTA\", \"FECHA_PAGO\", \"ESTADO\", \"USUARIO_CREACION\") " +
                "VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {5}, 'A', 'creador')",
                id, tipoPago, id.Substring(0, 2), id.Substring(2), desde, desde.AddDays(14));
        }
    }
}
