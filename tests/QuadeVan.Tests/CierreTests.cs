/*
 * Drives the annual closing of CierreController through Mvc.Post and then reads the CIERRE and
 * CIERRE_DETALLE rows it wrote, keyed by ANO_FISCAL and TIPO. Generar and Aplicar write TIPO "B",
 * and the ExcedenteSocio actions write TIPO "E". Each test first puts members and movements in
 * place with the static helpers. It then posts a generation, checks the computed lines, and in
 * most cases applies the result and checks that a further attempt answers with success false and a
 * msg text.
 */
using System;
using System.Linq;
using QuadeVan.Controllers;
using QuadeVan.Models;
using Xunit;

namespace QuadeVan.Tests
{
    using static CierreProcedureTests;
    using static Mvc;

    /// <summary>
    /// The annual closing as the Bono_Educativo and Excedente pages run it: generate, generate again, apply.
    /// Fiscal years 1943-1948; the members joined from 1943 and left by 1948, so they count in no other test's year.
    /// </summary>
    public class CierreTests
    {
        [Fact]
        public void Bono_educativo_is_generated_replaced_and_applied()
        {
            // This member joins in 1944, before fiscal 1946 begins, so the line for him is marked
            // COMPLETO "S" below. Both members have their baja in 1948, after the year.
            int completo = Socio(new DateTime(1944, 3, 1), baja: new DateTime(1948, 6, 30));
            // Joining on 2 October 1946 and counting to 31 December inclusive gives 30 + 30 + 31 =
            // 91 active days.
            int parcial = Socio(new DateTime(1946, 10, 2), baja: new DateTime(1948, 6, 30));

            Assert.True((bool)Json(Mvc.Post<CierreController>("Generar", new { fiscal = 1946, excedente = 10000m, nota = "Primero" }))["success"]);
            // A second Generar for the same year replaces the first instead of failing. Only one
            // CIERRE row remains, and it carries the second note and amount.
            Assert.True((bool)Json(Mvc.Post<CierreController>("Generar", new { fiscal = 1946, excedente = 20000m, nota = "Segundo" }))["success"]);

            using (var db = new QuadeVanEntities())
            {
                var cierre = db.CIERRE.Single(c => c.ANO_FISCAL == 1946 && c.TIPO == "B");
                Assert.Equal("Segundo", cierre.NOTA);
                // 2,400 is 12% of the second surplus of 20,000. The first surplus of 10,000 would
                // have given 1,200, which shows the replacement took effect.
                Assert.Equal(2400m, cierre.RESERVA_EDUCACION);
                var lineaParcial = db.CIERRE_DETALLE.Single(d => d.ANO_FISCAL == 1946 && d.TIPO == "B" && d.SOCIO == parcial);
                var lineaCompleta = db.CIERRE_DETALLE.Single(d => d.ANO_FISCAL == 1946 && d.TIPO == "B" && d.SOCIO == completo);
                // 91 days of 365: 24.93% of the base share; the whole-year member gets his share plus the pooled rest.
                Assert.Equal(91, lineaParcial.DIAS_ACTIVO);
                Assert.Equal(24.93m, lineaParcial.PORCENT_BONO);
                // The proportional bonus is the base bonus scaled by days and rounded to cents.
                // For example, a base of 1,000 gives 1,000 × 91 / 365 = 249.32.
                Assert.Equal(Math.Round(lineaParcial.BONO * 91 / 365, 2), lineaParcial.BONO_PROPORCIONAL);
                Assert.Equal("S", lineaCompleta.COMPLETO);
                // With only two members, this line must exceed its own base bonus because it also
                // receives the rest the partial member did not take.
                Assert.True(lineaCompleta.BONO_PROPORCIONAL > lineaCompleta.BONO);
            }

            // The first apply succeeds and marks the closing APLICADO "S".
            Assert.True((bool)Json(Mvc.Post<CierreController>("Aplicar", new { fiscal = 1946 }))["success"]);
            var otra = Json(Mvc.Post<CierreController>("Aplicar", new { fiscal = 1946 }));

            // Once the bonus is applied, a second Aplicar fails with the same message as an apply
            // that comes before any Generar.
            Assert.False((bool)otra["success"]);
            Assert.Equal("Debe generar el bono antes de aplicarlo", (string)otra["msg"]);
            // The refused second apply leaves the flag that the first apply set.
            using (var db = new QuadeVanEntities())
                Assert.Equal("S", db.CIERRE.Single(c => c.ANO_FISCAL == 1946 && c.TIPO == "B").APLICADO);
        }

        [Fact]
        public void A_year_whose_members_all_joined_during_it_gives_each_his_proportional_bonus()
        {
            // The only member of 1943 joins on 1 July, so nobody covers the whole year and no
            // whole-year member can take the pooled rest.
            int parcial = Socio(new DateTime(1943, 7, 1), baja: new DateTime(1944, 1, 1));

            Assert.True((bool)Json(Mvc.Post<CierreController>("Generar", new { fiscal = 1943, excedente = 10000m, nota = "Solo parciales" }))["success"]);

            using (var db = new QuadeVanEntities())
            {
                var linea = db.CIERRE_DETALLE.Single(d => d.ANO_FISCAL == 1943 && d.TIPO == "B" && d.SOCIO == parcial);
                // The line has COMPLETO "N" and a base bonus of 1,200, which is 12% of the 10,000
                // surplus. From 1 July to 31 December inclusive is 184 days, so 1,200 × 184 / 365
                // = 604.93.
                Assert.Equal(new object[] { "N", 1200m, Math.Round(1200m * 184 / 365, 2) }, new object[] { linea.COMPLETO, linea.BONO, linea.BONO_PROPORCIONAL });
            }
        }

        [Fact]
        public void A_year_with_savings_alone_gives_the_whole_surplus_to_the_savings()
        {
            int socio = Socio(new DateTime(1944, 1, 1), baja: new DateTime(1946, 1, 1));
            // This deposit is the only movement of 1945 in these tests, so only the savings base
            // is above zero.
            Deposito(socio, "E", 50m, new DateTime(1945, 4, 1));

            Assert.True((bool)Json(Mvc.Post<CierreController>("GenerarExcedenteSocio", new { fiscal = 1945, excedente = 900m, nota = "Solo ahorros" }))["success"]);

            using (var db = new QuadeVanEntities())
            {
                var linea = db.CIERRE_DETALLE.Single(d => d.ANO_FISCAL == 1945 && d.TIPO == "E");
                // The savings base of 50 out of a total of 50 takes all 900, and the contribution
                // and interest parts stay at zero.
                Assert.Equal(new[] { 900m, 0m, 0m }, new[] { linea.RECIBIR_AHORROS, linea.RECIBIR_APORT, linea.RECIBIR_INTERES });
            }
        }

        [Fact]
        public void Excedente_is_generated_applied_and_then_refused()
        {
            Cambio(new DateTime(1947, 5, 1), 35m);
            int uno = Socio(new DateTime(1946, 1, 1), baja: new DateTime(1948, 6, 30));
            // Member uno has savings of 300, a contribution and a fee of 20. Member dos has only
            // savings of 100 and a fee of 20.
            Deposito(uno, "E", 300m, new DateTime(1947, 2, 1));
            Aporte(uno, 1947, 3500m, new DateTime(1947, 5, 1));
            Cuota(uno, 20m, new DateTime(1947, 6, 1), true);
            int dos = Socio(new DateTime(1946, 1, 1), baja: new DateTime(1948, 6, 30));
            Deposito(dos, "E", 100m, new DateTime(1947, 3, 1));
            Cuota(dos, 20m, new DateTime(1947, 7, 1), true);

            Assert.True((bool)Json(Mvc.Post<CierreController>("GenerarExcedenteSocio", new { fiscal = 1947, excedente = 5400m, nota = "Excedente 1947" }))["success"]);

            using (var db = new QuadeVanEntities())
            {
                // Bases 400 / 100 / 40 of 540 split 5,400 into 4,000 / 1,000 / 400.
                var lineas = db.CIERRE_DETALLE.Where(d => d.ANO_FISCAL == 1947 && d.TIPO == "E").OrderBy(d => d.SOCIO).ToList();
                Assert.Equal(new[] { uno, dos }, lineas.Select(d => d.SOCIO));
                // The savings part of 4,000 is split 300 : 100, giving 3,000 and 1,000.
                Assert.Equal(new[] { 3000m, 1000m }, lineas.Select(d => d.RECIBIR_AHORROS));
                // All 1,000 of the contribution part goes to uno, the only member with an Aporte.
                Assert.Equal(new[] { 1000m, 0m }, lineas.Select(d => d.RECIBIR_APORT));
                // The interest part of 400 is split between the two equal fees of 20, giving 200
                // each.
                Assert.Equal(new[] { 200m, 200m }, lineas.Select(d => d.RECIBIR_INTERES));
            }
            // After this apply, a new GenerarExcedenteSocio for 1947 is refused, whatever amount
            // it carries.
            Assert.True((bool)Json(Mvc.Post<CierreController>("AplicarExcedenteSocio", new { fiscal = 1947 }))["success"]);
            var otra = Json(Mvc.Post<CierreController>("GenerarExcedenteSocio", new { fiscal = 1947, excedente = 1m, nota = "Otra" }));

            Assert.False((bool)otra["success"]);
            Assert.Equal("El excedente ya fue generado y aplicado para este año fiscal: 1947", (string)otra["msg"]);
            using (var db = new QuadeVanEntities())
            {
                var cierre = db.CIERRE.Single(c => c.ANO_FISCAL == 1947 && c.TIPO == "E");
                Assert.Equal("S", cierre.APLICADO);
                // The refused run with the note "Otra" did not overwrite the applied closing.
                Assert.Equal("Excedente 1947", cierre.NOTA);
            }
        }

        [Fact]
        public void A_year_with_nothing_to_distribute_answers_with_a_message()
        {
            // These tests record no savings, contributions or fees in 1948, so the generation has
            // nothing to split.
            var generar = Json(Mvc.Post<CierreController>("GenerarExcedenteSocio", new { fiscal = 1948, excedente = 1000m, nota = "Nada" }));
            var aplicar = Json(Mvc.Post<CierreController>("AplicarExcedenteSocio", new { fiscal = 1948 }));

            Assert.False((bool)generar["success"]);
            Assert.Equal("No hay ahorros, aportaciones ni intereses que distribuir en el año fiscal: 1948", (string)generar["msg"]);
            Assert.False((bool)aplicar["success"]);
            Assert.Equal("Debe generar el manejo de excedente antes de aplicarlo", (string)aplicar["msg"]);
            // The refused generation writes no CIERRE row for the year, and the apply answers that
            // the surplus must be generated first.
            using (var db = new QuadeVanEntities())
                Assert.False(db.CIERRE.Any(c => c.ANO_FISCAL == 1948));
        }
    }
}
