/*
 * Handles the year-end closing of a cooperative's surplus for administrators, with two kinds of
 * closing: an educational bonus (type "B") and a surplus distribution to members (type "E"). Each
 * kind is handled in two steps. A Generar action computes the per-member lines and saves them as a
 * CIERRE header with CIERRE_DETALLE children marked APLICADO "N". A matching Aplicar action then
 * flips that header to "S". Regenerating before applying first deletes the unapplied closing
 * through spBorrar_Cierre, and once a year and type is applied, both generating and applying are
 * refused. Every POST action answers with JSON holding success and msg.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Models;
using QuadeVan.Models.ViewModels;
using QuadeVan.Models.LogicaNegocio;
using Microsoft.AspNet.Identity;

namespace QuadeVan.Controllers
{
    /// <summary>
    /// The role restriction declared on this attribute applies to every action in the controller,
    /// including the JSON endpoints and the report views.
    /// </summary>
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public class CierreController : Controller
    {
        /// <summary>
        /// Shared context used for the existence checks, the stored-procedure reads and the
        /// APLICADO update. Inserts and deletes run on separate short-lived contexts. Dispose
        /// releases this context at the end of the request.
        /// </summary>
        private QuadeVanEntities db = new QuadeVanEntities();
        // GET: Cierre
        public ActionResult Bono_Educativo()
        {
            return View();
        }

        public ActionResult Excedente()
        {
            return View();
        }
        /// <summary>
        /// Builds the educational-bonus closing for bono.fiscal. Twelve percent of bono.excedente
        /// becomes a reserve, and that reserve is split equally among active members. Members
        /// active less than 365 days are prorated, and what they give up is pooled and shared among
        /// full-year members. The result is saved as an unapplied "B" closing.
        /// </summary>
        [HttpPost]
        public ActionResult Generar(BonoEducativoViewModel bono)
        {
            // respuesta only becomes true after SaveChanges succeeds. On an invalid model or a
            // reserve of zero or less, the client gets success false with an empty message.
            bool respuesta = false;
            string mensaje = "";
            decimal reserva = 0;
            decimal bonoSocio = 0;
            decimal sobrante = 0;
            decimal sobranteProporcional = 0;
            // Staging table whose columns match CIERRE_DETALLE one to one. Bonus rows fill only
            // the day, bonus and remainder columns and leave the savings, contribution and
            // interest columns at zero.
            System.Data.DataTable data = new System.Data.DataTable();
            DataColumn colLinea = data.Columns.Add("LINEA", typeof(Int32));
            DataColumn colFiscal = data.Columns.Add("ANO_FISCAL", typeof(Int32));
            DataColumn colTipo = data.Columns.Add("TIPO", typeof(string));
            DataColumn colSocio = data.Columns.Add("SOCIO", typeof(Int32));
            DataColumn colDiasActivo = data.Columns.Add("DIAS_ACTIVO", typeof(Int32));
            DataColumn colPorcentBono = data.Columns.Add("PORCENT_BONO", typeof(decimal));
            DataColumn colAhorros = data.Columns.Add("AHORROS", typeof(decimal));
            DataColumn colPorcentAhorros = data.Columns.Add("PORCENT_AHORRO", typeof(decimal));
            DataColumn colRecibirAhorros = data.Columns.Add("RECIBIR_AHORROS", typeof(decimal));
            DataColumn colAportaciones = data.Columns.Add("APORTACIONES", typeof(decimal));
            DataColumn colPorcentAportaciones = data.Columns.Add("PORCENT_APORT", typeof(decimal));
            DataColumn colRecibirAportaciones = data.Columns.Add("RECIBIR_APORT", typeof(decimal));
            DataColumn colInteres = data.Columns.Add("INTERES", typeof(decimal));
            DataColumn colPorcentInteres = data.Columns.Add("PORCENT_INTERES", typeof(decimal));
            DataColumn colRecibirInteres = data.Columns.Add("RECIBIR_INTERES", typeof(decimal));
            DataColumn colBono = data.Columns.Add("BONO", typeof(decimal));
            DataColumn colBonoProp = data.Columns.Add("BONO_PROPORCIONAL", typeof(decimal));
            DataColumn colSobrante = data.Columns.Add("SOBRANTE", typeof(decimal));
            DataColumn colCompleto = data.Columns.Add("COMPLETO", typeof(string));
            if (ModelState.IsValid)
            {
                // An applied bonus for this year blocks any regeneration. Only the else branch at
                // the bottom reports it.
                int existe = db.CIERRE.Where(c => c.ANO_FISCAL == bono.fiscal && c.APLICADO == "S" && c.TIPO == "B").Count();
                if (existe == 0)
                {
                    // An existing unapplied bonus is a previous draft, so it is removed and
                    // recomputed rather than added to.
                    var gen = db.CIERRE.Where(c => c.ANO_FISCAL == bono.fiscal && c.APLICADO == "N" && c.TIPO == "B").ToList();
                    if (gen.Count > 0)
                    {
                        using (QuadeVanEntities contexto = new QuadeVanEntities())
                        {
                            // The delete runs in its own context, which is disposed straight away,
                            // so the shared db context has nothing pending from it.
                            contexto.spBorrar_Cierre(bono.fiscal, "B");
                        }
                    }
                    // The query is re-run after the delete so that new lines are only inserted
                    // when no unapplied "B" closing remains for the year.
                    var genAct = db.CIERRE.Where(c => c.ANO_FISCAL == bono.fiscal && c.APLICADO == "N" && c.TIPO == "B").ToList();
                    if (genAct.Count == 0)
                    {
                        // Example: an excedente of 10,000.00 gives a reserve of 1,200.00. A zero
                        // or negative excedente skips the whole calculation.
                        reserva = (bono.excedente * .12M);
                        if (reserva > 0)
                        {
                            //Conteo de socios activos (todas las antigüedades)
                            int cantSocActivos = db.DIAS_ACTIVOS(bono.fiscal).Count();

                            // The rows come from a second call to DIAS_ACTIVOS. The count stored
                            // in CANT_SOCIO_ACTV comes from the earlier call.
                            var socActivos = db.DIAS_ACTIVOS(bono.fiscal).ToList(); 
                            // This is the equal share before any prorating. Example: 1,200.00
                            // among 4 active members gives 300.00 each. It is kept unrounded for
                            // the per-member math.
                            bonoSocio = reserva / cantSocActivos;
                            int consecutivo = 0;
                            string completo = "";
                            foreach (var op in socActivos)
                            {
                                // DIAS_ACTIVO is converted because the per-member fraction below
                                // needs a plain int.
                                int dias_activo = Convert.ToInt32(op.DIAS_ACTIVO);
                                int socio = op.SOCIO;
                                // The cast to decimal comes before the division; without it 73 /
                                // 365 would be integer division and yield 0. Example: 73 days
                                // gives 0.2, so porcentBono is 20 and bonoXSocio is 300.00 × 0.2 =
                                // 60.00.
                                decimal totPorcentDias = (decimal)dias_activo / 365;
                                decimal porcentBono = totPorcentDias * 100;
                                decimal bonoXSocio = bonoSocio * totPorcentDias;
                                //Socios que hayan estado activos menos de un año
                                if (porcentBono < 100)
                                {
                                    // Example continued: 300.00 − 60.00 leaves 240.00 for the
                                    // pool.
                                    sobrante = bonoSocio - bonoXSocio;
                                    // The pooled remainder is rounded on every step, so rounding
                                    // builds up over members.
                                    sobranteProporcional = Math.Round((sobranteProporcional + sobrante), 2);
                                    // "N" keeps this row out of the pass that shares the pooled
                                    // remainder.
                                    completo = "N";
                                }
                                else
                                {
                                    // A complete member leaves no remainder.
                                    sobrante = 0;
                                    // "S" rows are exactly the ones that get reinvSoc added to
                                    // BONO_PROPORCIONAL in the pass below.
                                    completo = "S";
                                }
                                // LINEA numbers the rows from 1 in the order DIAS_ACTIVOS returns
                                // them.
                                consecutivo++;
                                System.Data.DataRow dataRow = data.NewRow();
                                dataRow["LINEA"] = consecutivo;
                                dataRow["ANO_FISCAL"] = bono.fiscal;
                                dataRow["TIPO"] = "B";
                                dataRow["SOCIO"] = socio;
                                dataRow["DIAS_ACTIVO"] = dias_activo;
                                // Only the stored values are rounded to two decimals; the running
                                // figures above stay unrounded.
                                dataRow["PORCENT_BONO"] = Math.Round(porcentBono, 2);
                                // The surplus-distribution columns are zeroed so every bonus row
                                // has the same shape as an excedente row.
                                dataRow["AHORROS"] = 0;
                                dataRow["PORCENT_AHORRO"] = 0;
                                dataRow["RECIBIR_AHORROS"] = 0;
                                dataRow["APORTACIONES"] = 0;
                                dataRow["PORCENT_APORT"] = 0;
                                dataRow["RECIBIR_APORT"] = 0;
                                dataRow["INTERES"] = 0;
                                dataRow["PORCENT_INTERES"] = 0;
                                dataRow["RECIBIR_INTERES"] = 0;
                                // BONO holds the same equal share on every row, and
                                // BONO_PROPORCIONAL holds what the member actually gets.
                                dataRow["BONO"] = Math.Round(bonoSocio, 2);
                                dataRow["BONO_PROPORCIONAL"] = Math.Round(bonoXSocio, 2);
                                dataRow["SOBRANTE"] = Math.Round(sobrante, 2);
                                dataRow["COMPLETO"] = completo;
                                data.Rows.Add(dataRow);
                            }
                            // When every member is complete, nothing is pooled and this pass is
                            // skipped.
                            if (sobranteProporcional > 0)
                            {
                                //Conteo de socio activo con antigüedad mayor o igual a un año
                                int socActivosAntigAnio = db.DIAS_ACTIVOS(bono.fiscal).Where(s => s.DIAS_ACTIVO >= 365).Count();

                                // The pooled remainder is split evenly among members whose
                                // DIAS_ACTIVO is 365 or more; with none, nobody receives it.
                                // Example: 30.00 pooled among 3 full-year members gives 10.00
                                // added to each.
                                decimal reinvSoc = socActivosAntigAnio == 0 ? 0 : Math.Round((sobranteProporcional / socActivosAntigAnio), 2);
                                // Recorrido en data para actualizar sobrante
                                for (int i = 0; i < data.Rows.Count; i++)
                                {
                                    // Rows are updated in place, so the entity conversion below
                                    // sees the increased BONO_PROPORCIONAL.
                                    DataRow row = data.Rows[i];
                                    // Full-year members are recognised by the COMPLETO flag set in
                                    // the first pass, not by recomputing their days.
                                    if (row["COMPLETO"].ToString() == "S")
                                    {
                                        // Example: a full-year row with 300.00 plus a 10.00 share
                                        // becomes 310.00. Both parts are already two-decimal
                                        // values, so the sum needs no further rounding.
                                        decimal proporcional = Convert.ToDecimal(row["BONO_PROPORCIONAL"]) + reinvSoc;
                                        row["BONO_PROPORCIONAL"] = proporcional;
                                    }

                                }
                            }
                            // The table is empty only when DIAS_ACTIVOS returned no members. In
                            // that case nothing is saved and success stays false.
                            if (data.Rows.Count > 0)
                            {
                                // Each staged row becomes one CIERRE_DETALLE with the same column
                                // values. ToList materialises them before the insert context
                                // opens.
                                var results = data.Rows.Cast<DataRow>().Select(row => new CIERRE_DETALLE
                                {
                                    LINEA = Convert.ToInt32(row["LINEA"]),
                                    ANO_FISCAL = Convert.ToInt32(row["ANO_FISCAL"]),
                                    TIPO = row["TIPO"].ToString(),
                                    SOCIO = Convert.ToInt32(row["SOCIO"]),
                                    DIAS_ACTIVO = Convert.ToInt32(row["DIAS_ACTIVO"]),
                                    PORCENT_BONO = Convert.ToDecimal(row["PORCENT_BONO"]),
                                    AHORROS = Convert.ToDecimal(row["AHORROS"]),
                                    PORCENT_AHORRO = Convert.ToDecimal(row["PORCENT_AHORRO"]),
                                    RECIBIR_AHORROS = Convert.ToDecimal(row["RECIBIR_AHORROS"]),
                                    APORTACIONES = Convert.ToDecimal(row["APORTACIONES"]),
                                    PORCENT_APORT = Convert.ToDecimal(row["PORCENT_APORT"]),
                                    RECIBIR_APORT = Convert.ToDecimal(row["RECIBIR_APORT"]),
                                    INTERES = Convert.ToDecimal(row["INTERES"]),
                                    PORCENT_INTERES = Convert.ToDecimal(row["PORCENT_INTERES"]),
                                    RECIBIR_INTERES = Convert.ToDecimal(row["RECIBIR_INTERES"]),
                                    BONO = Convert.ToDecimal(row["BONO"]),
                                    BONO_PROPORCIONAL = Convert.ToDecimal(row["BONO_PROPORCIONAL"]),
                                    SOBRANTE = Convert.ToDecimal(row["SOBRANTE"]),
                                    COMPLETO = row["COMPLETO"].ToString()
                                }).ToList();
                                
                                // A fresh context performs the insert. Because the details are
                                // attached to the header's CIERRE_DETALLE collection, one
                                // SaveChanges writes the header and all its lines together.
                                using (QuadeVanEntities contexto = new QuadeVanEntities())
                                {
                                    // APLICADO "N" leaves the closing open to regeneration or to
                                    // Aplicar. UTILIDAD keeps the excedente the reserve was taken
                                    // from.
                                    CIERRE cierre = new CIERRE
                                    {
                                        ANO_FISCAL = bono.fiscal,
                                        TIPO = "B",
                                        UTILIDAD = bono.excedente,
                                        NOTA = bono.nota,
                                        FECHA_CREACION = DateTime.Now,
                                        USUARIO_CREACION = User.Identity.GetUserName(),
                                        APLICADO = "N",
                                        RESERVA_EDUCACION = reserva,
                                        CANT_SOCIO_ACTV = cantSocActivos
                                    };
                                    foreach (var detalle in results)
                                    {
                                        cierre.CIERRE_DETALLE.Add(detalle);
                                    }

                                    // Only the header is added; its details are reached through
                                    // the navigation collection.
                                    contexto.CIERRE.Add(cierre);
                                    contexto.SaveChanges();
                                    respuesta = true;
                                }
                                
                                
                            }

                        }
                    }
                }
                else
                {
                    respuesta = false;
                    // The fiscal year is appended to the message so the client can show which year
                    // is locked.
                    mensaje = "El bono educativo ya fue generado y aplicado para este año fiscal: " + bono.fiscal;
                }
            }
            // All four POST actions return this same {success, msg} shape.
            return new JsonResult { Data = new { success = respuesta, msg = mensaje } };
        }

        /// <summary>
        /// Marks the generated educational bonus for bono.fiscal as applied, which locks it against
        /// Generar. It requires an unapplied "B" closing to exist and no applied one for the year.
        /// </summary>
        [HttpPost]
        public ActionResult Aplicar(BonoEducativoViewModel bono)
        {
            bool respuesta = false;
            string mensaje = "";
            if (ModelState.IsValid)
            {
                // Without an unapplied draft there is nothing to apply, and the user is told to
                // generate first.
                int generado = db.CIERRE.Where(c => c.ANO_FISCAL == bono.fiscal && c.APLICADO == "N" && c.TIPO == "B").Count();
                if (generado == 0)
                {
                    respuesta = false;
                    mensaje = "Debe generar el bono antes de aplicarlo";
                }
                else
                {
                    // An applied closing already exists, so a second one cannot be applied for the
                    // same year.
                    int aplicado = db.CIERRE.Where(c => c.ANO_FISCAL == bono.fiscal && c.APLICADO == "S" && c.TIPO == "B").Count();
                    if (aplicado == 0)
                    {
                        // When several unapplied closings match, only the first one returned is
                        // applied.
                        var cierre = db.CIERRE.Where(b => b.ANO_FISCAL == bono.fiscal && b.APLICADO == "N" && b.TIPO == "B").FirstOrDefault();
                        // Marking the entity Modified makes SaveChanges update all its columns.
                        // The APLICADO change made on the next line is included.
                        db.Entry(cierre).State = EntityState.Modified;
                        // "S" is the value every existence check tests for, so from here Generar
                        // and Aplicar both refuse this year and type.
                        cierre.APLICADO = "S";
                        db.SaveChanges();
                        respuesta = true;
                    }
                    else
                    {

                        respuesta = false;
                        mensaje = "El bono educativo ya fue generado y aplicado para este año fiscal: " + bono.fiscal;
                    }

                }
            }

            return new JsonResult { Data = new { success = respuesta, msg = mensaje } };
        }

        /// <summary>
        /// Builds the surplus-distribution closing for bono.fiscal. bono.excedente is divided among
        /// savings, contributions and interest by their share of the cooperative totals. Each
        /// category's portion is then divided among members by their own part of that category. The
        /// result is saved as an unapplied "E" closing.
        /// </summary>
        [HttpPost]
        public ActionResult GenerarExcedenteSocio(BonoEducativoViewModel bono)
        {
            bool respuesta = false;
            string mensaje = "";
            //databale
            System.Data.DataTable data = new System.Data.DataTable();
            // Same column layout as the bonus table, so both kinds of closing map onto
            // CIERRE_DETALLE the same way.
            DataColumn pcolLinea = data.Columns.Add("LINEA", typeof(Int32));
            DataColumn pcolFiscal = data.Columns.Add("ANO_FISCAL", typeof(Int32));
            DataColumn pcolTipo = data.Columns.Add("TIPO", typeof(string));
            DataColumn pcolSocio = data.Columns.Add("SOCIO", typeof(Int32));
            DataColumn pcolDiasActivo = data.Columns.Add("DIAS_ACTIVO", typeof(Int32));
            DataColumn pcolPorcentBono = data.Columns.Add("PORCENT_BONO", typeof(decimal));
            DataColumn pcolAhorros = data.Columns.Add("AHORROS", typeof(decimal));
            DataColumn pcolPorcentAhorros = data.Columns.Add("PORCENT_AHORRO", typeof(decimal));
            DataColumn pcolRecibirAhorros = data.Columns.Add("RECIBIR_AHORROS", typeof(decimal));
            DataColumn pcolAportaciones = data.Columns.Add("APORTACIONES", typeof(decimal));
            DataColumn pcolPorcentAportaciones = data.Columns.Add("PORCENT_APORT", typeof(decimal));
            DataColumn pcolRecibirAportaciones = data.Columns.Add("RECIBIR_APORT", typeof(decimal));
            DataColumn pcolInteres = data.Columns.Add("INTERES", typeof(decimal));
            DataColumn pcolPorcentInteres = data.Columns.Add("PORCENT_INTERES", typeof(decimal));
            DataColumn pcolRecibirInteres = data.Columns.Add("RECIBIR_INTERES", typeof(decimal));
            DataColumn pcolBono = data.Columns.Add("BONO", typeof(decimal));
            DataColumn pcolBonoProp = data.Columns.Add("BONO_PROPORCIONAL", typeof(decimal));
            DataColumn pcolSobrante = data.Columns.Add("SOBRANTE", typeof(decimal));
            DataColumn pcolCompleto = data.Columns.Add("COMPLETO", typeof(string));
            //dataBale end

            if (ModelState.IsValid)
            {
                // This mirrors Generar with type "E": an applied surplus closing for the year
                // blocks regeneration.
                var existe = db.CIERRE.Where(c => c.ANO_FISCAL == bono.fiscal && c.APLICADO == "S" && c.TIPO == "E").Count();
                if (existe == 0)
                {
                    var gen = db.CIERRE.Where(c => c.ANO_FISCAL == bono.fiscal && c.APLICADO == "N" && c.TIPO == "E").ToList();
                    if (gen.Count > 0)
                    {
                        using (QuadeVanEntities contexto = new QuadeVanEntities())
                        {
                            // A previous unapplied "E" draft is removed through the same stored
                            // procedure, passing "E" as the type.
                            contexto.spBorrar_Cierre(bono.fiscal, "E");
                        }
                    }
                    // The query is re-run after the delete; the calculation runs only when no
                    // unapplied "E" closing is left.
                    var genAct = db.CIERRE.Where(c => c.ANO_FISCAL == bono.fiscal && c.APLICADO == "N" && c.TIPO == "E").ToList();
                    if (genAct.Count == 0)
                    {
                        // Per-member savings, contributions and interest for the year. The stored
                        // procedure takes the fiscal year as a string.
                        var listado = db.spListarTotalSocioCalculoExcedente(bono.fiscal.ToString()).ToList();

                        // Cooperative-wide totals for the same year. They are the denominators for
                        // each member's share.
                        var total = db.spListarTotalCalculoExcedente(bono.fiscal.ToString()).ToList();
                        decimal totalAhorro = 0;
                        decimal totalAporte = 0;
                        decimal totalInteres = 0;
                        // Each pass overwrites the totals, so if several rows come back, the last
                        // row's values are the ones used.
                        foreach (var op in total)
                        {
                            totalAhorro = Convert.ToDecimal(op.AHORRO);
                            totalAporte = Convert.ToDecimal(op.APORTACION);
                            totalInteres = Convert.ToDecimal(op.INTERES);
                        }
                        decimal subtotal = 0;
                        decimal porcentAhorroTotal = 0;
                        decimal porcentAporteTotal = 0;
                        decimal porcentInteresTotal = 0;
                        decimal recibirAhorroTotal = 0;
                        decimal recibirAporteTotal = 0;
                        decimal recibirInteresTotal = 0;
                        decimal sumatoriaRecibir = 0;

                        // This second pass over the same totals derives the category portions. As
                        // above, the last row decides the values kept.
                        foreach (var op in total)
                        {
                            decimal ahorro = Convert.ToDecimal(op.AHORRO);
                            decimal aporte = Convert.ToDecimal(op.APORTACION);
                            decimal interes = Convert.ToDecimal(op.INTERES);
                            // These are the cooperative-wide shares of the surplus for savings,
                            // contributions and interest, each in proportion to its part of the
                            // combined total. Example: 600/300/100 of a 1,000 total with a
                            // 5,000.00 surplus gives 3,000.00, 1,500.00 and 500.00. A year with
                            // nothing to distribute has no total row, so this loop does not run.
                            subtotal = ahorro + aporte + interes;
                            porcentAhorroTotal = (ahorro / subtotal ) * 100;
                            porcentAporteTotal = (aporte / subtotal) * 100;
                            porcentInteresTotal = (interes / subtotal) * 100;

                            // These three portions are the amounts passed down to members below.
                            // Together they add up to bono.excedente.
                            recibirAhorroTotal = (ahorro / subtotal) * bono.excedente;
                            recibirAporteTotal = (aporte / subtotal) * bono.excedente;
                            recibirInteresTotal = (interes / subtotal) * bono.excedente;
                            sumatoriaRecibir = recibirAhorroTotal + recibirAporteTotal + recibirInteresTotal;
                        }

                        // COMPLETO is always "S" for excedente rows because no prorating by days
                        // applies here.
                        int consecutivo = 0;
                        string completo = "S";
                        foreach (var op in listado)
                        {
                            // Example: with totals 600/300/100 and 5,000.00 to distribute, a
                            // member with 150 in savings holds 25% of savings and receives 25% of
                            // 3,000.00, which is 750.00.
                            int socio = op.SOCIO;
                            decimal ahorro = op.AHORRO;
                            decimal aporte = op.APORTACION;
                            decimal interes = op.INTERES;
                            consecutivo++;
                            System.Data.DataRow dataRow = data.NewRow();
                            dataRow["LINEA"] = consecutivo;
                            dataRow["ANO_FISCAL"] = bono.fiscal;
                            dataRow["TIPO"] = "E";
                            dataRow["SOCIO"] = socio;
                            // The day and bonus columns are zero because this distribution does
                            // not depend on time active.
                            dataRow["DIAS_ACTIVO"] = 0; 
                            dataRow["PORCENT_BONO"] = 0;
                            dataRow["AHORROS"] = ahorro;
                            // Each member receives their proportional part of each category's
                            // share; a category whose total is zero gives nobody anything. Values
                            // are stored unrounded, unlike the bonus rows.
                            dataRow["PORCENT_AHORRO"] = totalAhorro == 0 ? 0 : (ahorro / totalAhorro) * 100;
                            dataRow["RECIBIR_AHORROS"] = totalAhorro == 0 ? 0 : recibirAhorroTotal * (ahorro / totalAhorro);
                            dataRow["APORTACIONES"] = aporte;
                            dataRow["PORCENT_APORT"] = totalAporte == 0 ? 0 : (aporte / totalAporte) * 100;
                            dataRow["RECIBIR_APORT"] = totalAporte == 0 ? 0 : recibirAporteTotal * (aporte / totalAporte);
                            dataRow["INTERES"] = interes;
                            dataRow["PORCENT_INTERES"] = totalInteres == 0 ? 0 : (interes / totalInteres) * 100;
                            dataRow["RECIBIR_INTERES"] = totalInteres == 0 ? 0 : recibirInteresTotal * (interes / totalInteres);
                            dataRow["BONO"] = 0;
                            dataRow["BONO_PROPORCIONAL"] = 0;
                            dataRow["SOBRANTE"] = 0;
                            dataRow["COMPLETO"] = completo;
                            data.Rows.Add(dataRow);
                        }
                        // An empty member list means there is nothing to distribute, and the user
                        // gets the message in the else branch.
                        if (data.Rows.Count > 0)
                        {
                                // Same row-to-entity conversion as the bonus, producing one
                                // CIERRE_DETALLE per member.
                                var results = data.Rows.Cast<DataRow>().Select(row => new CIERRE_DETALLE
                                {
                                    LINEA = Convert.ToInt32(row["LINEA"]),
                                    ANO_FISCAL = Convert.ToInt32(row["ANO_FISCAL"]),
                                    TIPO = row["TIPO"].ToString(),
                                    SOCIO = Convert.ToInt32(row["SOCIO"]),
                                    DIAS_ACTIVO = Convert.ToInt32(row["DIAS_ACTIVO"]),
                                    PORCENT_BONO = Convert.ToDecimal(row["PORCENT_BONO"]),
                                    AHORROS = Convert.ToDecimal(row["AHORROS"]),
                                    PORCENT_AHORRO = Convert.ToDecimal(row["PORCENT_AHORRO"]),
                                    RECIBIR_AHORROS = Convert.ToDecimal(row["RECIBIR_AHORROS"]),
                                    APORTACIONES = Convert.ToDecimal(row["APORTACIONES"]),
                                    PORCENT_APORT = Convert.ToDecimal(row["PORCENT_APORT"]),
                                    RECIBIR_APORT = Convert.ToDecimal(row["RECIBIR_APORT"]),
                                    INTERES = Convert.ToDecimal(row["INTERES"]),
                                    PORCENT_INTERES = Convert.ToDecimal(row["PORCENT_INTERES"]),
                                    RECIBIR_INTERES = Convert.ToDecimal(row["RECIBIR_INTERES"]),
                                    BONO = Convert.ToDecimal(row["BONO"]),
                                    BONO_PROPORCIONAL = Convert.ToDecimal(row["BONO_PROPORCIONAL"]),
                                    SOBRANTE = Convert.ToDecimal(row["SOBRANTE"]),
                                    COMPLETO = row["COMPLETO"].ToString()
                                }).ToList();

                            // Header and lines are inserted through a fresh context in one
                            // SaveChanges, as in Generar.
                            using (QuadeVanEntities contexto = new QuadeVanEntities())
                            {
                                // RESERVA_EDUCACION is zero and CANT_SOCIO_ACTV is not set,
                                // because neither applies to an excedente closing.
                                CIERRE cierre = new CIERRE
                                {
                                    ANO_FISCAL = bono.fiscal,
                                    TIPO = "E",
                                    UTILIDAD = bono.excedente,
                                    NOTA = bono.nota,
                                    FECHA_CREACION = DateTime.Now,
                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                    APLICADO = "N",
                                    RESERVA_EDUCACION = 0
                                };
                                foreach (var detalle in results)
                                {
                                    cierre.CIERRE_DETALLE.Add(detalle);
                                }
                                contexto.CIERRE.Add(cierre);
                                contexto.SaveChanges();
                                respuesta = true;
                            }

                        }
                        else
                        {
                            // respuesta stays false on this path, so the client gets both the
                            // failure and the reason.
                            mensaje = "No hay ahorros, aportaciones ni intereses que distribuir en el año fiscal: " + bono.fiscal;
                        }
                    }
                }
                else
                {
                    respuesta = false;
                    mensaje = "El excedente ya fue generado y aplicado para este año fiscal: " + bono.fiscal;
                }
            }
            return new JsonResult { Data = new { success = respuesta, msg = mensaje } };
        }

        /// <summary>
        /// Does the same as Aplicar for type "E": it requires an unapplied surplus closing and
        /// flips it to applied unless one is already applied for the year.
        /// </summary>
        [HttpPost]
        public ActionResult AplicarExcedenteSocio(BonoEducativoViewModel bono)
        {
            bool respuesta = false;
            string mensaje = "";
            if (ModelState.IsValid)
            {
                int generado = db.CIERRE.Where(c => c.ANO_FISCAL == bono.fiscal && c.APLICADO == "N" && c.TIPO == "E").Count();
                if (generado == 0)
                {
                    respuesta = false;
                    mensaje = "Debe generar el manejo de excedente antes de aplicarlo";
                }
                else
                {
                    int aplicado = db.CIERRE.Where(c => c.ANO_FISCAL == bono.fiscal && c.APLICADO == "S" && c.TIPO == "E").Count();
                    if (aplicado == 0)
                    {
                        // When several unapplied "E" closings match, only the first one returned
                        // is updated.
                        var cierre = db.CIERRE.Where(b => b.ANO_FISCAL == bono.fiscal && b.APLICADO == "N" && b.TIPO == "E").FirstOrDefault();
                        // The Modified state covers every column, including the APLICADO change
                        // that follows.
                        db.Entry(cierre).State = EntityState.Modified;
                        cierre.APLICADO = "S";
                        db.SaveChanges();
                        respuesta = true;
                    }
                    else
                    {

                        respuesta = false;
                        mensaje = "El manejo de excedente ya fue generado y aplicado para este año fiscal: " + bono.fiscal;
                    }

                }
            }

            return new JsonResult { Data = new { success = respuesta, msg = mensaje } };
        }

        /// <summary>
        /// Creates the surplus report object and hands it to the view as its model.
        /// </summary>
        public ActionResult rptExcedente() {
            var report = new QuadeVan.Reports.Cierre.rptExcedente();
            return View(report);
        }

        /// <summary>
        /// Creates the educational-bonus report object and hands it to the view as its model.
        /// </summary>
        public ActionResult rptBonoEducativo()
        {
            var report = new QuadeVan.Reports.Cierre.rptBonoEducativo();
            return View(report);
        }

        /// <summary>
        /// The shared context is disposed only on the managed path, so its connection is released
        /// when the controller is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
