using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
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
    using static SolicitudTests;

    /// <summary>
    /// The loan jobs of PrestamosController. Each test has a pay type of its own (1011 to 1019) with its loan
    /// configuration and periods, and its own members; loans are made by formalizing an application set to state 4
    /// (the committee's approval, which is not in these files).
    /// </summary>
    public class PrestamosTests
    {
        [Fact]
        public void Formalizing_an_approved_application_saves_an_active_loan_with_its_schedule_and_its_page_opens_without_a_guarantor()
        {
            int socio, fiador;
            int solicitud = Aprobada(1011, out socio, out fiador);
            int nueva = Guardada(socio, fiador, 1);

            var halladas = JArray.FromObject(((JsonResult)Post<PrestamosController>("BuscarSolicitud", new { nombre = "Socio de prueba " + socio })).Data);
            var pagina = (ViewResult)Get<PrestamosController>("Formalizacion", new { solicitud });
            int prestamo = Formalizar(solicitud, socio, fiador, 1011, 12000m, 12);

            Assert.Equal(new[] { solicitud }, halladas.Select(s => (int)s["Id"]).ToArray());
            Assert.DoesNotContain(nueva, halladas.Select(s => (int)s["Id"]));
            Assert.Equal(new object[] { socio, fiador, 12000m }, new object[] { pagina.ViewData["ID_SOCIO"], pagina.ViewData["ID_FIADOR"], pagina.ViewData["MONTO"] });
            using (var db = new QuadeVanEntities())
            {
                var p = db.PRESTAMO.Single(x => x.ID == prestamo);
                var cuotas = db.PRESTAMO_DETALLE.Where(d => d.PRESTAMO == prestamo).OrderBy(d => d.CANT_CUOTA).ToList();
                Assert.Equal(new object[] { 6, "N", solicitud, 0.8m, 26, 26, new DateTime(2083, 3, 15) },
                    new object[] { p.ESTADO, p.DESEMBOLSO, p.SOLICITUD, p.TASA_INTERES, p.PLAZO, cuotas.Count, cuotas[0].FECHA });
                Assert.Equal(p.MONTO + p.INTERES_PRINCIPAL, p.TOTAL);
                Assert.Equal(12000m * 0.008m, cuotas[0].INTERES);
            }
            Assert.Empty(JArray.FromObject(((JsonResult)Post<PrestamosController>("BuscarSolicitud", new { nombre = "Socio de prueba " + socio })).Data));
            int sinFiador = Guardada(socio, fiador, 4);
            Sql("UPDATE \"PRESTAMO_SOLICITUD\" SET \"FIADOR\" = NULL WHERE \"ID\" = {0}", sinFiador);
            Assert.Null(((ViewResult)Get<PrestamosController>("Formalizacion", new { solicitud = sinFiador })).ViewData["ID_FIADOR"]);
        }

        [Fact]
        public void A_loan_type_without_interest_is_formalized_with_equal_instalments_of_the_principal()
        {
            TipoPago(1016, 14);
            Config(1, 1016, 0m, 36, 26);
            int socio, fiador;
            int prestamo = Formalizar(Aprobada(1016, out socio, out fiador), socio, fiador, 1016, 2600m, 6);

            using (var db = new QuadeVanEntities())
            {
                var p = db.PRESTAMO.Single(x => x.ID == prestamo);
                var cuotas = db.PRESTAMO_DETALLE.Where(d => d.PRESTAMO == prestamo).ToList();
                Assert.Equal(new object[] { 13, 2600m, 2600m }, new object[] { cuotas.Count, p.TOTAL, cuotas.Sum(d => d.CUOTA) });
                Assert.All(cuotas, d => Assert.Equal(0m, d.INTERES));
            }
        }

        [Fact]
        public void Loans_are_listed_shown_and_disbursed()
        {
            int socio, fiador;
            int prestamo = Formalizar(Aprobada(1012, out socio, out fiador), socio, fiador, 1012, 3000m, 6);

            var lista = (List<PRESTAMO>)((ViewResult)Get<PrestamosController>("Index")).Model;
            var borrar = (PRESTAMO)((ViewResult)Get<PrestamosController>("Delete", new { id = prestamo })).Model;
            var r = Json(Post<PrestamosController>("Desembolso", new { PRESTAMO = prestamo, CHEQUE = "CK-1012", OBSERVACION = "Prueba" }));

            Assert.Contains(lista, p => p.ID == prestamo);
            Assert.Equal(prestamo, borrar.ID);
            Assert.IsType<HttpNotFoundResult>(Get<PrestamosController>("Details", new { id = -1 }));
            Assert.Equal(new object[] { true, prestamo }, new object[] { (bool)r["Esvalido"], (int)r["id"] });
            Assert.Equal(1, Scalar("SELECT count(*)::int FROM \"DESEMBOLSO\" WHERE \"PRESTAMO\" = {0} AND \"CHEQUE\" = 'CK-1012' AND \"USUARIO_DESEMBOLSO\" = 'admin'", prestamo));
            Assert.Equal(1, Scalar("SELECT count(*)::int FROM \"PRESTAMO\" WHERE \"ID\" = {0} AND \"DESEMBOLSO\" = 'S'", prestamo));
        }

        [Fact]
        public void Editing_a_loan_keeps_the_columns_its_form_carries_hidden()
        {
            int socio, fiador;
            int prestamo = Formalizar(Aprobada(1013, out socio, out fiador), socio, fiador, 1013, 3000m, 6);
            Sql("UPDATE \"PRESTAMO\" SET \"DESEMBOLSO\" = 'S' WHERE \"ID\" = {0}", prestamo);
            PRESTAMO p;
            using (var db = new QuadeVanEntities())
                p = db.PRESTAMO.AsNoTracking().Single(x => x.ID == prestamo);

            var r = Post<PrestamosController>("Edit", new
            {
                p.ID, p.SOLICITUD, p.SOCIO, p.FIADOR, p.TIPO_PRESTAMO, p.FECHA_INICIO, p.FECHA_FIN, p.MONTO, p.PLAZO, p.MONEDA, RAZON = "Razón corregida",
                p.REFERENCIA, p.ESTADO, p.INTERES_PRINCIPAL, p.TASA_INTERES, p.TOTAL, p.DESEMBOLSO, p.TIPO_PAGO, p.PERIODO, p.TIPO_DEDUCCION, p.FECHA_PAGO,
                p.CAMBIO_FIADOR, p.REESTRUCTURACION, p.RETIRO, p.USUARIO_CREACION, p.FECHA_CREACION
            });

            Assert.Equal("Index", ((RedirectToRouteResult)r).RouteValues["action"]);
            using (var db = new QuadeVanEntities())
            {
                var e = db.PRESTAMO.Single(x => x.ID == prestamo);
                Assert.Equal(new object[] { "Razón corregida", "S", 1013, "052083", 1, "N", p.FECHA_PAGO },
                    new object[] { e.RAZON, e.DESEMBOLSO, e.TIPO_PAGO, e.PERIODO, e.TIPO_DEDUCCION, e.CAMBIO_FIADOR, e.FECHA_PAGO });
            }
        }

        [Fact]
        public void Changing_the_guarantor_moves_the_unpaid_instalments_with_their_running_balance_to_a_new_loan_and_closes_the_old_one()
        {
            int socio, fiador;
            int viejo = Formalizar(Aprobada(1014, out socio, out fiador), socio, fiador, 1014, 6000m, 6);
            Sql("UPDATE \"PRESTAMO_DETALLE\" SET \"PAGADA\" = 'S' WHERE \"PRESTAMO\" = {0} AND \"CANT_CUOTA\" <= 4", viejo);
            int nuevoFiador = Socio(1014, new DateTime(2010, 1, 1)), reciente = Socio(1014, DateTime.Today.AddMonths(-30));

            var mismo = Json(Post<PrestamosController>("ChangeFiador", new { PRESTAMO = viejo, SOCIO = socio, FIADOR_NEW = socio }));
            var actual = Json(Post<PrestamosController>("ChangeFiador", new { PRESTAMO = viejo, SOCIO = socio, FIADOR_NEW = fiador }));
            var corto = Json(Post<PrestamosController>("ChangeFiador", new { PRESTAMO = viejo, SOCIO = socio, FIADOR_NEW = reciente }));
            var ajeno = Json(Post<PrestamosController>("ChangeFiador", new { PRESTAMO = viejo, SOCIO = fiador, FIADOR_NEW = nuevoFiador }));
            var r = Json(Post<PrestamosController>("ChangeFiador", new { PRESTAMO = viejo, SOCIO = socio, FIADOR_NEW = nuevoFiador }));

            Assert.Equal(new[] { "El socio y el Fiador no pueden ser los mismo", "El fiador que selecciono es el actual que tiene el préstamo.",
                                 "El socio no cumple con la antiguedad para ser un fiador.", "El préstamo no pertenece al socio indicado." },
                new[] { (string)mismo["Message"], (string)actual["Message"], (string)corto["Message"], (string)ajeno["Message"] });
            Assert.True((bool)r["Success"], (string)r["Message"]);
            int nuevo = (int)r["Prestamo"];
            using (var db = new QuadeVanEntities())
            {
                var pendientes = db.PRESTAMO_DETALLE.Where(d => d.PRESTAMO == viejo && d.CANT_CUOTA > 4).OrderBy(d => d.CANT_CUOTA).ToList();
                var n = db.PRESTAMO.Single(x => x.ID == nuevo);
                var cuotas = db.PRESTAMO_DETALLE.Where(d => d.PRESTAMO == nuevo).OrderBy(d => d.CANT_CUOTA).ToList();
                var o = db.PRESTAMO.Single(x => x.ID == viejo);
                Assert.Equal(new object[] { nuevoFiador, viejo, 6, pendientes.Count, pendientes.Sum(d => d.AMORTIZACION), pendientes.Sum(d => d.INTERES) },
                    new object[] { n.FIADOR, n.PRESTAMO_OLD, n.ESTADO, n.PLAZO, n.MONTO, n.INTERES_PRINCIPAL });
                Assert.Equal(pendientes.Sum(d => d.CUOTA), n.TOTAL);
                Assert.Equal(pendientes.Select((d, i) => n.TOTAL - pendientes.Take(i + 1).Sum(x => x.CUOTA)), cuotas.Select(d => d.SALDO_PRINCIPAL));
                Assert.Equal(Enumerable.Range(1, pendientes.Count), cuotas.Select(d => d.CANT_CUOTA));
                Assert.Equal(pendientes.Select(d => d.FECHA), cuotas.Select(d => d.FECHA));
                Assert.Equal(new object[] { 7, "S" }, new object[] { o.ESTADO, o.CAMBIO_FIADOR });
            }
        }

        [Fact]
        public void Restructuring_files_an_application_for_the_balance_and_closes_the_old_loans_all_or_nothing()
        {
            int socio, fiador;
            int prestamo = Formalizar(Aprobada(1015, out socio, out fiador), socio, fiador, 1015, 6000m, 6);
            Sql("UPDATE \"PRESTAMO_DETALLE\" SET \"PAGADA\" = 'S' WHERE \"PRESTAMO\" = {0} AND \"CANT_CUOTA\" <= 3", prestamo);
            var dato = Json(Post<PrestamosController>("DatoReestructuracion", new { prestamo }));
            decimal principal = (decimal)dato["amortizacion"], interes = (decimal)dato["intereses"];
            Func<decimal, NameValueCollection> formulario = monto => new NameValueCollection
            {
                { "ReestructuracionDetalle[0].prestamo", prestamo.ToString() }, { "ReestructuracionDetalle[0].principal", principal.ToString(CultureInfo.InvariantCulture) },
                { "ReestructuracionDetalle[0].interes", interes.ToString(CultureInfo.InvariantCulture) }, { "ReestructuracionDetalle[0].cuotas", (string)dato["contador"] },
                { "SOCIO_ID_FIADOR", fiador.ToString() }, { "TIPO_PRESTAMO", "1" }, { "RAZON", "Consolidación" }, { "FECHA_SOLICITUD", "2083-03-05" },
                { "REFERENCIA", "6" }, { "MONEDA", "2" }, { "MONTO", monto.ToString(CultureInfo.InvariantCulture) }, { "PLAZO", "12" }, { "PERIODO", "05/2083" }
            };

            var perdido = formulario(0m);                                     // a loan that is gone, listed first
            foreach (var k in new[] { "prestamo", "principal", "interes", "cuotas" })
                perdido["ReestructuracionDetalle[1]." + k] = perdido["ReestructuracionDetalle[0]." + k];
            perdido["ReestructuracionDetalle[0].prestamo"] = "-1";
            Assert.ThrowsAny<Exception>(() => Run<PrestamosController>("POST", "Reestructuracion", new NameValueCollection(), perdido, Admin));
            Assert.Equal(0, Scalar("SELECT count(*)::int FROM \"PRESTAMO_SOLICITUD\" WHERE \"SOCIO\" = {0} AND \"ESTADO\" = 1", socio));
            var corto = Json(Run<PrestamosController>("POST", "Reestructuracion", new NameValueCollection(), formulario(100m), Admin));
            var r = Json(Run<PrestamosController>("POST", "Reestructuracion", new NameValueCollection(), formulario(0m), Admin));

            Assert.Equal("El monto solicitado es inferior a la reestructuración, en tal caso ponga cero en el monto", (string)corto["MSG"]);
            Assert.True((bool)r["status"], (string)r["MSG"]);
            using (var db = new QuadeVanEntities())
            {
                int id = (int)r["Idsolicitud"];
                var s = db.PRESTAMO_SOLICITUD.Single(x => x.ID == id);
                var p = db.PRESTAMO.Single(x => x.ID == prestamo);
                Assert.Equal(new object[] { socio, fiador, 1, principal + interes, "052083" }, new object[] { s.SOCIO, s.FIADOR, s.ESTADO, s.MONTO, s.PERIODO });
                Assert.Equal(new object[] { 7, "S", id }, new object[] { p.ESTADO, p.REESTRUCTURACION, p.PRESTAMO_OLD });
                Assert.False(db.PRESTAMO_DETALLE.Any(d => d.PRESTAMO == prestamo && d.PAGADA == "N"));
            }
        }

        // ---- data (plain SQL and the actions themselves) ----

        /// <summary>A pay type with its regular-loan configuration and period 05/2083, two members, and an application of theirs in state 4.</summary>
        private static int Aprobada(int tipoPago, out int socio, out int fiador)
        {
            TipoPago(tipoPago, 14);
            Config(1, tipoPago, 0.8m, 36, 26);
            Periodo("05", "2083", tipoPago, new DateTime(2083, 3, 1), new DateTime(2083, 3, 14));
            socio = Socio(tipoPago, new DateTime(2015, 1, 1));
            fiador = Socio(tipoPago, new DateTime(2012, 1, 1));
            return Guardada(socio, fiador, 4, monto: 12000m, periodo: "052083");
        }

        private static int Formalizar(int solicitud, int socio, int fiador, int tipoPago, decimal monto, int plazo)
        {
            var r = Json(Post<PrestamosController>("Formalizacion", new
            {
                SOLICITUD = solicitud, SOCIO_ID = socio, SOCIO_ID_FIADOR = fiador, TIPO_PRESTAMO = 1, TIPO_PAGO = tipoPago.ToString(), MONEDA = 2, MONTO = monto,
                PLAZO = plazo, RAZON = "Prueba", REFERENCIA = 1, PERIODO = "052083", TIPO_DEDUCCION = 1
            }));
            Assert.True((bool)r["success"], (string)r["message"]);
            return (int)r["prestamo"];
        }
    }
}
