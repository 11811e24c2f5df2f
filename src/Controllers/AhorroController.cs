/*
 * Serves the AHORRO screens. It lists balances, looks up one socio's figures, computes how much of
 * a balance may be applied, and posts AHORRO amounts either to PRESTAMO_DETALLE installments or
 * out by cheque. Validation reads go through the shared db context. Each posting then opens its
 * own QuadeVanEntities context and a database transaction. A posting creates a CAJA receipt
 * numbered from CONSECUTIVOS, then an APLICACION_AHORRO row that blocks a second posting in the
 * same period, advances the consecutive and debits AHORRO with an "S" AHORRO_DETALLE row.
 * Consulta_Ahorro and AplicacionInteresDispensado only compute amounts for the client and write
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using QuadeVan.Models;
using QuadeVan.Models.LogicaNegocio;
using QuadeVan.Reports.Ahorro;
using QuadeVan.Models.ViewModels;
using static QuadeVan.Utilidades.stm3w_Enums;

namespace QuadeVan.Controllers
{
    /// <summary>
    /// The attribute sits at class level, so whatever AccessDeniedAuthorize enforces for the
    /// Administrador role applies to every action below, including the JSON endpoints.
    /// </summary>
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public class AhorroController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by every read here and released in Dispose.
        /// The two posting actions do not write through it: they open a second context inside a
        /// using block. Rows read through db (period, socio, consecutive) are therefore read
        /// outside the write transaction.
        /// </summary>
        private QuadeVanEntities db = new QuadeVanEntities();

        // GET: Ahorro
        public ActionResult Index()
        {
            // Include makes PERSONA load in the same query as AHORRO, so the view can show each
            // person's fields without a separate load per row.
            var aHORRO = db.AHORRO.Include(a => a.PERSONA);
            return View(aHORRO.ToList());
        }

        /// <summary>
        /// Returns every AHORRO row with its balance and owner's name and employee number. There is
        /// no filter or paging, so the whole table is sent each time.
        /// </summary>
        [HttpPost]
        public JsonResult GetAhorros()
        {
            // PERSONA is reached through the navigation property inside the projection, so Entity
            // Framework turns this into a single joined SQL query. The anonymous type is
            // materialised by the ToList below.
            var query = (from p in db.AHORRO
                         select new
                         {
                             ID = p.ID,
                             SOCIO = p.SOCIO,
                             SALDO = p.SALDO_ACTUAL,
                             NOMBRE = p.PERSONA.NOMBRES,
                             NO_EMPLEADO = p.PERSONA.NO_EMPLEADO
                         });

            // The list is wrapped under a "data" key instead of being returned as a bare array.
            // The client therefore receives an object of the form { data: [...] }.
            var result = new
           {
               data = query.ToList(),
           };

            // JsonResult is built directly with no JsonRequestBehavior set. It is therefore served
            // only to the POST requests that the attribute already requires.
            return new JsonResult
            {
                Data = result
            };
        }

        public ActionResult Historial_Ahorros(int socio)
        {
            return View();
        }

        public ActionResult Consulta_Ahorro()
        {
            return View();
        }

        /// <summary>
        /// Builds the socio summary card. The socio must be active, a period must be found for the
        /// socio's TIPO_PAGO, and that period must have ESTADO "A". Otherwise existe is false and
        /// mensaje explains which check failed. Amounts are returned as "N2" strings in the current
        /// culture, and ahorro_total is aportaciones plus the AHORRO balance.
        /// </summary>
        [HttpPost]
        public ActionResult GetDatoSocio(int Socio)
        {
            // Every output starts empty or zero. Each failure branch therefore still returns the
            // complete JSON shape, with only existe and mensaje meaningful.
            bool existe = false;
            string mensaje = "";
            string empleado = "";
            string nombre = "";
            string agencia = "";
            string salario = "";
            string cuota = "";
            string fecha_ingreso = "";
            string periodo = "";
            string periodo_pago = "";
            string fecha_pago = "";
            string aportaciones = "";
            string monto_ptmo = "";
            string ahorros = "";
            decimal monto = 0;
            string prox_pagare = "";
            string pp_id = "";
            decimal aportes = 0;
            decimal tc = 0;
            decimal ahorro_ext = 0;
            decimal ahorro_periodo = 0;

            if (!string.IsNullOrEmpty(Socio.ToString()))
            {
                // A PERSONA with any FECHA_BAJA value counts as not found. This takes the "El
                // numero de socio No existe" branch rather than a separate message.
                var persona = db.PERSONA
                  .Where(p => p.ID == Socio
                  && p.FECHA_BAJA == null).FirstOrDefault();

                if (persona != null)
                {
                    existe = true;
                    empleado = persona.NO_EMPLEADO;
                    nombre = persona.NOMBRES;
                    // AGENCIA1 is a navigation property read after the query. It is loaded on
                    // access and must exist for this line to succeed.
                    agencia = persona.AGENCIA1.NOMBRE;
                    salario = persona.SALARIO.ToString("N2");
                    cuota = persona.CUOTA_AHORRO.ToString("N2");
                    fecha_ingreso = persona.FECHA_INGRESO.ToString("dd/MM/yyyy");
                    // spGetPeriodo is called with the same date and TIPO_PAGO twice. Mode 2 gives
                    // the value checked here for emptiness, and mode 1 (below) gives the key used
                    // to look up PERIODO. An empty mode-2 result stops the method with the "No a
                    // aperturado" message.
                    periodo = db.spGetPeriodo(DateTime.Now.Date, persona.TIPO_PAGO,2)
                        .FirstOrDefault();

                    if (string.IsNullOrEmpty(periodo))
                    {
                        mensaje = "No a aperturado un periodo válido";
                        existe = false;
                    }
                    else
                    {
                        // The mode-1 value is the period identifier. It is what the response
                        // returns as "periodo" and what AHORRO_DETALLE.PERIODO is compared against
                        // further down.
                        periodo_pago = db.spGetPeriodo(DateTime.Now.Date, persona.TIPO_PAGO, 1)
                        .FirstOrDefault();
                        // Find takes the composite key in the order (ID, TIPO_PAGO). If the
                        // procedure returns an identifier with no PERIODO row, per is null and the
                        // ESTADO check that follows throws.
                        PERIODO per = db.PERIODO.Find(periodo_pago, persona.TIPO_PAGO);
                        // Only an open period with ESTADO "A" gets figures. Any other state falls
                        // to the "El periodo esta Cerrado" message, even if that state is not
                        // literally a closed code.
                        if (per.ESTADO == "A")
                        {
                            fecha_pago = per.FECHA_PAGO.ToString("dd/MM/yyyy");

                            DateTime fecha_cierre = db.PERIODO.Where(f => f.ID == per.ID
                                  && f.TIPO_PAGO == per.TIPO_PAGO).Select(f => f.FECHA_HASTA).FirstOrDefault();

                            tc = SolicitudLogic.GetTipoCambio(fecha_cierre);

                            // The decimal is formatted to a two-decimal "N2" string and converted
                            // back to decimal below for the arithmetic. Both conversions use the
                            // current culture, so every amount used in Total is rounded to two
                            // places first. For example, 1234.567 becomes "1,234.57" and then
                            // 1234.57.
                            aportaciones = SolicitudLogic.Aportaciones(Socio).ToString("N2");
                            // Only the first AHORRO row for the socio is read. With none,
                            // FirstOrDefault yields the default value and the balance shows as
                            // 0.00.
                            var saldoahorro = db.AHORRO.Where(a => a.SOCIO == Socio).Select(a => a.SALDO_ACTUAL).FirstOrDefault();
                            ahorros = saldoahorro.ToString("N2");

                            var MontoPrestamos = SolicitudLogic.MontoPrestamo(Socio);


                            monto_ptmo = MontoPrestamos.ToString("N2");

                            decimal prox_periodo = SolicitudLogic.PrestamoXPeriodo(Socio, per.ID, per.TIPO_PAGO);
                            
                            /* todo el ahorro extraordinario realizado en un solo periodo*/
                            var tp= db.spGetAplicacionAhorro(Socio, per.ID, per.TIPO_PAGO)
                            .FirstOrDefault();

                            if (tp > 0)
                            {
                                ahorro_ext = Convert.ToDecimal(tp);
                            }

                            pp_id = per.ID;
                            // Checks whether the socio has a regular (non-extraordinary) "E"
                            // AHORRO_DETALLE entry in the current payment period. Only the MONTO
                            // of the first matching row is read, and with no match it is the
                            // default 0.
                            var monto_deposito = (from a in db.AHORRO
                                          join b in db.AHORRO_DETALLE
                                          on a.ID equals b.AHORRO
                                          where a.SOCIO == Socio
                                          && b.PERIODO == pp_id
                                          && b.TRANSACCION=="E"
                                          && b.EXTRAORDINARIO==false
                                          select b.MONTO).FirstOrDefault();

                            // The whole AHORRO balance counts toward the next payment only when
                            // that regular entry exists for the period. Otherwise ahorro_periodo
                            // stays 0.
                            if (monto_deposito > 0)
                            {
                                ahorro_periodo = Convert.ToDecimal(ahorros);
                            }

                            aportes = Convert.ToDecimal(aportaciones);

                            // prox_pagare is aportes plus the conditional balance minus the loan
                            // amount. Example: aportes 500, balance 2000 with a regular entry this
                            // period, and loan amount 800 give 1700.00. Without that entry the
                            // same figures give -300.00, and the negative value is returned as is.
                            var Total = (Convert.ToDecimal(aportes) + Convert.ToDecimal(ahorro_periodo)
                                - Convert.ToDecimal(monto_ptmo));

                            prox_pagare = Total.ToString("N2");

                            // ahorro_total never depends on the period entry: it is always aportes
                            // plus the rounded AHORRO balance. With 500 and 2000 it is 2500.00.
                            monto = ((Convert.ToDecimal(aportes) + 
                                Convert.ToDecimal(ahorros)));

                        }else
                        {
                            mensaje = "El periodo esta Cerrado, favor comuniquese con su Administrador!!";
                            existe = false;
                        }

                    }


                }
                else
                {
                    // A missing or deactivated socio leaves all other fields empty. The client
                    // should rely on existe, not on field contents.
                    mensaje = "El numero de socio No existe";
                    existe = false;
                }
            }

            // The "periodo" key carries periodo_pago, the mode-1 identifier, not the mode-2 value
            // checked earlier.
            var result = new
            {
                existe = existe,
                mensaje = mensaje,
                empleado = empleado,
                nombre = nombre,
                agencia = agencia,
                salario = salario,
                cuota = cuota,
                fecha_ingreso = fecha_ingreso,
                periodo = periodo_pago,
                fecha_pago = fecha_pago,
                monto_ptmo = monto_ptmo,
                prox_pagare = prox_pagare,
                ahorro_total = monto.ToString("N2")
            };

            return new JsonResult
            {
                Data = result
            };
        }

        /// <summary>
        /// Builds the autocomplete list for the socio search box from active PERSONA rows that have
        /// an AHORRO record. Each entry carries the data the client needs to pre-fill salary, cuota
        /// and the AHORRO id.
        /// </summary>
        [HttpPost]
        public JsonResult BuscarSocio(string nombre)
        {
            List<AutoCompleteAhorro> model = new List<AutoCompleteAhorro>();

            // The join yields one entry per AHORRO row, so a socio with two AHORRO records appears
            // twice. The Contains filter runs in SQL against the projected Name, which is the ID
            // followed by a space and NOMBRES. Typing digits therefore matches socio IDs as well
            // as names; for example "12" matches socio 12 and socio 312.
            model = (from a in db.PERSONA
                     join d in db.AHORRO
                     on a.ID equals d.SOCIO
                     where a.FECHA_BAJA == null
                     select new AutoCompleteAhorro
                     {
                         Id = a.ID,
                         Empleado = a.NO_EMPLEADO,
                         Cedula = a.CEDULA,
                         Name = a.ID + " " + a.NOMBRES,
                         Salario = a.SALARIO,
                         Cuota = a.CUOTA_AHORRO,
                         Tipo_Pago = a.TIPO_PAGO,
                         ahorro = d.ID
                     }).Where(z => z.Name.Contains(nombre)).ToList();

            // AllowGet permits JSON over GET, but the HttpPost attribute still limits the action
            // to POST requests.
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Computes, without saving, how much of a socio's AHORRO may be applied this period. It
        /// also reports the extraordinary-deposit ceiling for the socio's months of seniority. The
        /// percentage is 25% when the socio has any loan amount and 90% when there is none.
        /// Ceilings are 500, 1000, 1500 and 2000 for 2–11, 12–23, 24–35 and 36+ months, and 0 below
        /// two months. Each tier repeats the same steps with its own ceiling.
        /// </summary>
        [HttpPost]
        public JsonResult Consulta_Ahorro(AhorroConsultaViewModels consulta)
        {
            bool existe = false;
            double monto = 0;
            double monto_permitido = 0;
            double monto_inicial = 0;
            double max_pagado = 0;
            double tasa = 0;

            double max = 0;
            double monto_ahorrado = 0;
            decimal ahorros = 0;
            decimal ptmos = 0;
            string mensaje = "";

            // DbFunctions.DiffMonths is evaluated by the database as a count of month boundaries
            // crossed, not of whole months elapsed. An ingreso on the last day of one month counts
            // as 1 on the first day of the next. An unknown socio makes soc null, and the next
            // line then throws.
            var soc = db.PERSONA.Where(x => x.ID == consulta.socio)
                        .Select(s => new  {Antiguedad = DbFunctions.DiffMonths(s.FECHA_INGRESO, DateTime.Now) }).FirstOrDefault();

            int antiguedad = int.Parse(soc.Antiguedad.ToString());

            // Both figures come from SolicitudLogic. ahorros is the base the percentage is applied
            // to, and ptmos only decides which percentage applies.
            ahorros = SolicitudLogic.Ahorros(consulta.socio);
            ptmos = SolicitudLogic.MontoPrestamo(consulta.socio);

            var tipo_pago = db.PERSONA.Where(p => p.ID == consulta.socio).Select(p => p.TIPO_PAGO).FirstOrDefault();

            // The mode-1 value is the period identifier used to find this period's AHORRO_DETALLE
            // rows. The mode-2 value on the next line is only appended to the ceiling message.
            var periodo =
                db.spGetPeriodo(DateTime.Now.Date, tipo_pago,1).FirstOrDefault();

            var periodo_texto = db.spGetPeriodo(DateTime.Now.Date, tipo_pago, 2).FirstOrDefault();
            // Without an AHORRO row ahorro_id is the default value. The deposit queries then find
            // nothing and every tier takes its no-deposit path.
            var ahorro_id = db.AHORRO.Where(a => a.SOCIO == consulta.socio)
                .Select(a => a.ID).FirstOrDefault();

            // Example: ahorros 3000 with any loan amount above zero gives a permitted amount of
            // 750. With no loans it gives 2700.
            if (ptmos > 0)
            {
                tasa = 0.25;
            }else
            {
                tasa = 0.9;
            }

            // The missing-period check runs before seniority. Without a period the method returns
            // existe false with all amounts 0, whatever the socio's age.
            if (periodo == null)
            {
                existe = false;
                mensaje = "Debe aperturar el Periodo.";
            }
            else if (antiguedad >= 2 && antiguedad < 12)
            {
                // Tier for 2 to 11 months. The same probe, sum and ceiling test are repeated in
                // the three tiers below with only max changed.
                max = 500;

                // Probes for any extraordinary "E" entry in this period before summing. Sum
                // therefore runs only when rows exist. The test relies on the found ID being above
                // 0.
                int id_ahorro_ext = db.AHORRO_DETALLE
                    .Where(e => e.AHORRO == ahorro_id && e.PERIODO ==periodo
                    && e.EXTRAORDINARIO == true && e.TRANSACCION == "E")
                    .Select(e => e.ID).FirstOrDefault();

                if (id_ahorro_ext > 0)
                {
                    // Total of all extraordinary deposits already made in this period, converted
                    // to double for the comparison with max.
                    var monto_ahorro = db.AHORRO_DETALLE
                        .Where(e => e.AHORRO == ahorro_id && e.PERIODO == periodo
                        && e.EXTRAORDINARIO == true && e.TRANSACCION == "E")
                        .Select(e => e.MONTO).Sum();
                    // The test is strictly greater than. A socio who has deposited exactly the
                    // ceiling still gets the amounts computed. Above the ceiling, existe stays
                    // true but only the message is filled and every amount stays 0.
                    if(Convert.ToDouble(monto_ahorro) > max)
                    {
                        existe = true;
                        mensaje = "Ya realizo el monto maximo de 2000 en ahorro extraordinario para este periodo." + periodo_texto;
                    }
                    else
                    {
                        var max2 = max - Convert.ToDouble(monto_ahorro);

                        // The client receives the tier ceiling as "max". The amount already
                        // deposited goes separately as "y".
                        max_pagado = max;   

                        // The applicable amount depends only on the balance and the loan-based
                        // percentage, not on the deposits made. Example: balance 4000 and a loan
                        // present give 1000, while 400 already deposited is reported only as y =
                        // 400.
                        var aplicacion_ptmo = Convert.ToDouble(ahorros) * tasa;

                        monto_inicial = Convert.ToDouble(ahorros);
                        monto_permitido = aplicacion_ptmo;
                        monto = aplicacion_ptmo;
                        monto_ahorrado = Convert.ToDouble(monto_ahorro);

                        existe = true;
                    }
                }

                else
                {
                    // No extraordinary entry this period, so monto_ahorrado is reported as 0 and
                    // the full ceiling is available.
                    max_pagado = max;
                    var aplicacion_ptmo = Convert.ToDouble(ahorros) * tasa;

                    monto_inicial = Convert.ToDouble(ahorros);
                    monto_permitido = aplicacion_ptmo;
                    monto = aplicacion_ptmo;
                    monto_ahorrado = 0;

                    existe = true;
                }
            }
            else if (antiguedad >= 12 && antiguedad < 24)
            {
                // Tier for 12 to 23 months, with a ceiling of 1000 and otherwise the same steps as
                // the first tier.
                max = 1000;

                int id_ahorro_ext = db.AHORRO_DETALLE
                    .Where(e => e.AHORRO == ahorro_id && e.PERIODO == periodo
                    && e.EXTRAORDINARIO == true && e.TRANSACCION == "E")
                    .Select(e => e.ID).FirstOrDefault();

                if (id_ahorro_ext > 0)
                {
                    var monto_ahorro = db.AHORRO_DETALLE
                        .Where(e => e.AHORRO == ahorro_id && e.PERIODO == periodo
                        && e.EXTRAORDINARIO == true && e.TRANSACCION == "E")
                        .Select(e => e.MONTO).Sum();
                    if (Convert.ToDouble(monto_ahorro) > max)
                    {
                        existe = true;
                        mensaje = "Ya realizo el monto maximo de 2000 en ahorro extraordinario para este periodo." + periodo_texto;
                    }
                    else
                    {
                        var max2 = max - Convert.ToDouble(monto_ahorro);

                        max_pagado = max;
                        var aplicacion_ptmo = Convert.ToDouble(ahorros) * tasa;

                        monto_inicial = Convert.ToDouble(ahorros);
                        monto_permitido = aplicacion_ptmo;
                        monto = aplicacion_ptmo;
                        monto_ahorrado = Convert.ToDouble(monto_ahorro);

                        existe = true;

                    }
                }

                else
                {
                    max_pagado = max;

                    var aplicacion_ptmo = Convert.ToDouble(ahorros) * tasa;

                    monto_inicial = Convert.ToDouble(ahorros);
                    monto_permitido = aplicacion_ptmo;
                    monto = aplicacion_ptmo;
                    monto_ahorrado = 0;

                    existe = true;
                }

            }
            else if (antiguedad >= 24 && antiguedad < 36)
            {
                // Tier for 24 to 35 months, with a ceiling of 1500.
                max = 1500;

                int id_ahorro_ext = db.AHORRO_DETALLE
                    .Where(e => e.AHORRO == ahorro_id && e.PERIODO == periodo
                    && e.EXTRAORDINARIO == true && e.TRANSACCION == "E")
                    .Select(e => e.ID).FirstOrDefault();

                if (id_ahorro_ext > 0)
                {
                    var monto_ahorro = db.AHORRO_DETALLE
                        .Where(e => e.AHORRO == ahorro_id && e.PERIODO == periodo
                        && e.EXTRAORDINARIO == true && e.TRANSACCION == "E")
                        .Select(e => e.MONTO).Sum();

                    if (Convert.ToDouble(monto_ahorro) > max)
                    {
                        existe = true;
                        mensaje = "Ya realizo el monto maximo de 2000 en ahorro extraordinario para este periodo." + periodo_texto;
                    }
                    else
                    {
                        var max2 = max - Convert.ToDouble(monto_ahorro);

                        max_pagado = max;

                        var aplicacion_ptmo = Convert.ToDouble(ahorros) * tasa;

                        monto_inicial = Convert.ToDouble(ahorros);
                        monto_permitido = aplicacion_ptmo;
                        monto = aplicacion_ptmo;
                        monto_ahorrado = Convert.ToDouble(monto_ahorro);

                        existe = true;
                    }

                }

                else
                {
                    max_pagado = max;

                    var aplicacion_ptmo = Convert.ToDouble(ahorros) * tasa;

                    monto_inicial = Convert.ToDouble(ahorros);
                    monto_permitido = aplicacion_ptmo;
                    monto = aplicacion_ptmo;
                    monto_ahorrado = 0;

                    existe = true;
                }
            }
            else if (antiguedad >= 36)
            {
                // Tier for 36 months or more, with a ceiling of 2000 and no upper bound.
                max = 2000;

                int id_ahorro_ext = db.AHORRO_DETALLE
                    .Where(e => e.AHORRO == ahorro_id && e.PERIODO == periodo
                    && e.EXTRAORDINARIO == true && e.TRANSACCION == "E")
                    .Select(e => e.ID).FirstOrDefault();

                if (id_ahorro_ext > 0)
                {
                    var monto_ahorro = db.AHORRO_DETALLE
                      .Where(e => e.AHORRO == ahorro_id && e.PERIODO == periodo
                      && e.EXTRAORDINARIO == true && e.TRANSACCION == "E")
                      .Select(e => e.MONTO).Sum();
                    if (Convert.ToDouble(monto_ahorro) > max)
                    {
                        existe = true;
                        mensaje = "Ya realizo el monto maximo de 2000 en ahorro extraordinario para este periodo." + periodo_texto;
                    }
                    else
                    {
                        var max2 = max - Convert.ToDouble(monto_ahorro);

                        max_pagado = max;
                        var aplicacion_ptmo = Convert.ToDouble(ahorros) * tasa;

                        monto_inicial = Convert.ToDouble(ahorros);
                        monto_permitido = aplicacion_ptmo;
                        monto = aplicacion_ptmo;
                        monto_ahorrado = Convert.ToDouble(monto_ahorro);

                        existe = true;
                    }
                }

                else
                {
                    max_pagado = max;
                    var aplicacion_ptmo = Convert.ToDouble(ahorros) * tasa;

                    monto_inicial = Convert.ToDouble(ahorros);
                    monto_permitido = aplicacion_ptmo;
                    monto = aplicacion_ptmo;
                    monto_ahorrado = 0;

                    existe = true;
                }
            }
            else
            {
                // Under two months the ceiling is 0, yet existe is still true and the percentage
                // amount is still computed. Only the message tells the client that extraordinary
                // deposits are not allowed.
                max = 0;
                max_pagado = max;
                /* si no ha realizado una aplicacion en este periodo aplica el % permitido*/
                var aplicacion_ptmo = Convert.ToDouble(ahorros) * tasa;


                monto_inicial = Convert.ToDouble(ahorros);
                monto_permitido = aplicacion_ptmo;
                monto = aplicacion_ptmo;
                monto_ahorrado = 0;

                existe = true;
                mensaje = "El socio no tiene la antiguedad suficiente para realizar ahorros extraordinarios";
            }



            // monto_permitido and monto are always equal and rounded to two decimals.
            // monto_inicial is the unrounded balance. x is the SolicitudLogic loan amount and y
            // the extraordinary amount already deposited this period.
            var result = new
            {
                existe = existe,
                mensaje = mensaje,

                monto_inicial = monto_inicial,
                monto_permitido = Math.Round(monto_permitido, 2),
                monto = Math.Round(monto, 2),
                max = max_pagado,
                tasa = tasa,
                x = ptmos,
                y = monto_ahorrado
            };

            return new JsonResult
            {
                Data = result
            };
        }

        public ActionResult RetiroAhorro()
        {
            return View();
        }

        /// <summary>
        /// Feeds the nullable AHORRO id straight into the report's first parameter and hides that
        /// parameter, so the viewer does not ask the user for it.
        /// </summary>
        public ActionResult rptAhorroDetalle(int? ahorro)
        {
            var reporte = new rptAhorroDetalle();
            reporte.Parameters[0].Value = ahorro;
            reporte.Parameters[0].Visible = false;
            return View(reporte);
        }

        public ActionResult rptAhorroDetalleAll(int? socio)
        {
            // Resolves the socio to the first matching AHORRO id. A null or unknown socio passes
            // the default value to the report rather than failing.
            var ahorro = db.AHORRO.Where(a => a.SOCIO == socio).Select(a => a.ID).FirstOrDefault();
            var reporte = new rptAhorroDetalleAll();
            reporte.Parameters[0].Value = ahorro;
            reporte.Parameters[0].Visible = false;
            return View(reporte);
        }

        public ActionResult AplicacionAhorroPtmo()
        {
            return View();
        }

        /// <summary>
        /// Estimates, without saving, the interest difference for paying the first cant_cuotas
        /// unpaid installments of loan ptmo ahead of time. It compares the interest that would
        /// still be charged under the one-year rule with the interest plus amortisation already on
        /// this period's unapplied planilla. The returned monto is the absolute difference rounded
        /// to two places. Any exception sets status false and returns its message.
        /// </summary>
        [HttpPost]
        public JsonResult AplicacionInteresDispensado(string ptmo, int cant_cuotas, int socio, string periodo)
        {
            bool status = false;
            string msj = "";
            decimal interes = 0;
            decimal inters = 0;
            decimal amort = 0;
            int pagosAnio = 1;
            decimal totalPeriodos = 0;
            decimal totalAplicar = 0;
            string per = "";
            DataRow dr = null;
            // tb receives one row per selected installment, in the order of the Rows.Add call
            // further down. Only its INTERES column is read when the totals are computed.
            DataTable tb = new DataTable();
            tb.Columns.Add("ID", typeof(int));
            tb.Columns.Add("CUOTA", typeof(decimal));
            tb.Columns.Add("AMORTIZACION", typeof(decimal));
            tb.Columns.Add("INTERES", typeof(decimal));
            tb.Columns.Add("CANT_CUOTA", typeof(int));
            tb.Columns.Add("USUARIO_MODIFICACION", typeof(string));
            tb.Columns.Add("FECHA_MODIFICACION", typeof(DateTime));
            tb.Columns.Add("PAGADA", typeof(string));
            tb.Columns.Add("FECHA_PAGO", typeof(DateTime));
            tb.Columns.Add("USUARIO_PAGO", typeof(string));
            tb.Columns.Add("ROC", typeof(int));
            tb.Columns.Add("TRANSACCION_CAJA", typeof(int));
            tb.Columns.Add("PRESTAMO", typeof(int));
            tb.Columns.Add("PERIODO", typeof(string));
            tb.Columns.Add("ROW", typeof(string));

            DataTable tb2 = new DataTable();
            tb2.Columns.Add("ID", typeof(int));
            tb2.Columns.Add("CUOTA", typeof(decimal));
            tb2.Columns.Add("AMORTIZACION", typeof(decimal));
            tb2.Columns.Add("INTERES", typeof(decimal));
            tb2.Columns.Add("CANT_CUOTA", typeof(int));
            tb2.Columns.Add("USUARIO_MODIFICACION", typeof(string));
            tb2.Columns.Add("FECHA_MODIFICACION", typeof(DateTime));
            tb2.Columns.Add("PAGADA", typeof(string));
            tb2.Columns.Add("FECHA_PAGO", typeof(DateTime));
            tb2.Columns.Add("USUARIO_PAGO", typeof(string));
            tb2.Columns.Add("ROC", typeof(int));
            tb2.Columns.Add("TRANSACCION_CAJA", typeof(int));
            tb2.Columns.Add("PRESTAMO", typeof(int));
            tb2.Columns.Add("PERIODO", typeof(string));

            try
            {
                // DIAS of the socio's payment type becomes the divisor for pagosAnio. A zero DIAS
                // makes the division throw, and the catch below turns that into status false.
                var dias_pago = db.PERSONA.Where(t => t.ID == socio).Select(t => t.TIPO_PAGO1.DIAS).FirstOrDefault();
                var forma_pres = db.PRESTAMO.Where(p => p.ID.ToString() == ptmo).Select(p => p.TIPO_PAGO).FirstOrDefault();

                // ptmo arrives as text and is compared with the loan ID's string form, so it must
                // match that format exactly; for example "012" does not find loan 12. Unpaid
                // installments are taken in ID order, so the lowest IDs are the ones assumed to be
                // paid.
                List<PRESTAMO_DETALLE> cuotas = db.PRESTAMO_DETALLE
                .Where(c => c.PAGADA == "N" && c.PRESTAMO.ToString() == ptmo).OrderBy(x => x.ID).Take(cant_cuotas).ToList();

                // Finds this socio's detail rows on an unapplied planilla ("N") for the requested
                // period. The join is on both PERIODO and TIPO_PAGO, and the header's TIPO_PAGO is
                // matched against the DIAS value read above.
                var planilla_apl = (from c in db.PLANILLA
                                    join d in db.PLANILLA_DETALLE
                                    on new 
                                    { 
                                        c.PERIODO,
                                        c.TIPO_PAGO 
                                    } equals new 
                                    { 
                                        d.PERIODO,
                                        d.TIPO_PAGO 
                                    }
                                    where d.SOCIO == socio
                                    && c.PERIODO == periodo
                                    && c.TIPO_PAGO == dias_pago
                                    && c.APLICADO == "N"
                                    select d).ToList();

                // Count of installments already paid on this loan. It is compared with pagosAnio
                // to decide whether the loan is past its first year of payments.
                var cuotasPagadas = (from c
                                  in db.PRESTAMO_DETALLE
                                  where c.PAGADA == "S"
                                  && c.PRESTAMO.ToString() == ptmo
                                  select new
                                  {
                                      c.ID,
                                      c.CUOTA,
                                      c.CANT_CUOTA,
                                      c.AMORTIZACION,
                                      c.INTERES
                                  }).ToList();

                var fechaPagos3 = (from c
                                   in db.PRESTAMO_DETALLE
                                   where c.PRESTAMO.ToString() == ptmo
                                   select new
                                   {
                                       c.ID,
                                       c.CUOTA,
                                       c.CANT_CUOTA,
                                       c.AMORTIZACION,
                                       c.INTERES
                                   }).ToList();

                // RETIRO "S" makes every selected installment count with its interest, whatever
                // the paid count.
                var retiro = db.PRESTAMO.Where(r => r.ID.ToString() == ptmo).Select(r => r.RETIRO).FirstOrDefault();
                // Integer division: a DIAS of 15 gives 365 / 15 = 24 payments a year, 30 gives 12,
                // and 7 gives 52.
                pagosAnio = 365 / Convert.ToInt32(dias_pago);

                // For each pending planilla row, adds the INTERES and AMORTIZACION of unpaid
                // installments on that planilla that still carry interest (APLICA_INTERES true).
                // These are amounts the payroll already expects to collect.
                if (planilla_apl.Count > 0)
                {
                    foreach (var plan in planilla_apl)
                    {
                        var interes_libre = db.PRESTAMO_DETALLE
                            .Where(c => c.PAGADA == "N"
                            && c.PRESTAMO.ToString() == ptmo
                            && c.APLICA_INTERES == true
                            && c.PLANILLA == plan.PERIODO
                            && c.TIPO_PAGO_PLANILLA == plan.TIPO_PAGO).ToList();

                        foreach (var q in interes_libre)
                        {
                            interes += Convert.ToDecimal(q.INTERES);
                            amort += Convert.ToDecimal(q.AMORTIZACION);
                        }
                    }
                }

                foreach (var q in cuotas)
                {
                    dr = tb.NewRow();


                    // The second DateTime.Now and user name fill FECHA_PAGO and USUARIO_PAGO.
                    // PAGADA is "N" and PRESTAMO holds the ptmo text, because the table is only
                    // used here for summing.
                    tb.Rows.Add(q.ID, q.CUOTA, q.AMORTIZACION, q.INTERES, q.CANT_CUOTA, User.Identity.GetUserName(),
                        DateTime.Now, "N", DateTime.Now, User.Identity.GetUserName(), 0, 0, ptmo, DBNull.Value);
                }

                // The test is strictly greater than. With pagosAnio 24, the first branch needs at
                // least 25 paid installments, and then the interest of every selected installment
                // is added.
                if (cuotasPagadas.Count > pagosAnio)
                {
                    foreach (DataRow row in tb.Rows)
                    {
                        totalPeriodos += Convert.ToDecimal(row["INTERES"]);
                    }
                }
                else
                {
                    int count = cuotasPagadas.Count();

                    // For RETIRO "S" both arms add INTERES, so all selected installments
                    // contribute their interest.
                    if (retiro == "S")
                    {

                        foreach (DataRow row in tb.Rows)
                        {
                            count = count + 1;

                            if (count <= pagosAnio)
                            {
                                totalPeriodos += Convert.ToDecimal(row["INTERES"]);
                            }
                            else
                            {
                                totalPeriodos += Convert.ToDecimal(row["INTERES"]);
                            }
                        }

                    }
                    else
                    {

                        // Otherwise the running count decides. With pagosAnio 24, 22 already paid
                        // and four selected at 10 interest each, counts 23 and 24 add nothing, and
                        // counts 25 and 26 add 10 each, for 20.
                        foreach (DataRow row in tb.Rows)
                        {
                            count = count + 1;

                            if (count <= pagosAnio)
                            {
                                totalPeriodos += (0);
                            }
                            else
                            {
                                totalPeriodos += Convert.ToDecimal(row["INTERES"]);
                            }

                        }
                    }
                }

                // The payroll total mixes interest and amortisation, while totalPeriodos holds
                // interest only.
                decimal total_planilla = interes + amort;

                // Both branches give the absolute difference. Example: 20 of interest against a
                // planilla total of 35 yields 15.00, and 35 against 20 yields the same.
                if (totalPeriodos > total_planilla)
                {
                    totalPeriodos = Math.Round(Convert.ToDecimal(totalPeriodos - total_planilla),2);
                }
                else
                {
                    totalPeriodos = Math.Round(Convert.ToDecimal(total_planilla - totalPeriodos),2);
                }

                status = true;
            }

            catch (Exception ex)
            {
                // On failure monto still carries whatever totalPeriodos had reached. This is 0
                // when the exception happened before the summing.
                msj = ex.Message;
                status = false;
            }

            // status true means only that the computation ran. A loan with nothing selected and no
            // planilla returns monto 0.00 with status true.
            var result = new
            {
                status = status,
                msj = msj,
                monto = totalPeriodos
            };

            return new JsonResult
            {
                Data = result
            };
        }

        /// <summary>
        /// Posts an AHORRO application against the installments of one or more loans. The request
        /// is rejected when the period is missing or "C", when the socio already has an
        /// APLICACION_AHORRO in that period, or when loan amount plus CUOTA_AHORRO exceeds the
        /// balance. It is also rejected when tot_aplicar is above 25% of the balance. One receipt
        /// number (roc) is shared by all loans: the receipt header, the application row and the
        /// AHORRO debit are written only for the first loan.
        /// </summary>
        [HttpPost]
        public JsonResult AplicacionAhorroPtmo(int socio, string periodo, 
            List<AhorroAplicacion> aplication, decimal tot_aplicar, string motivo)
        {
            bool status = false;
            string msj = "";
            string cons = "";

            // Only the simple parameters and the AhorroAplicacion list take part in model binding,
            // so this catches values that could not be bound.
            if (ModelState.IsValid)
            {
                if (aplication != null && aplication.Count > 0)
                {
                    // If the socio does not exist, dato_socio is null and the period query's use
                    // of its TIPO_PAGO throws. That exception is not turned into a JSON message.
                    var dato_socio = db.PERSONA.Where(s => s.ID == socio).FirstOrDefault();

                    var periodo_actual = db.PERIODO.Where(p => p.TIPO_PAGO == dato_socio.TIPO_PAGO && p.ID ==
                    periodo).FirstOrDefault();
                  
                    // These values are taken once, before any loan is processed, and are not
                    // refreshed after the debit.
                    var ahorros = Convert.ToDouble(SolicitudLogic.Ahorros(socio));
                    var ptmo = Convert.ToDouble(SolicitudLogic.MontoPrestamo(socio));
                    var descuento_ahorro = Convert.ToDouble(dato_socio.CUOTA_AHORRO);
                    var total_ptmo = ptmo + descuento_ahorro;
                    var ahorro_id = db.AHORRO.Where(a => a.SOCIO == socio).Select(a => a.ID).FirstOrDefault();

                    double mon_cubre = 0;

                    // Only a missing period or ESTADO "C" blocks here. Any other state passes,
                    // unlike GetDatoSocio, which requires "A".
                    if (periodo_actual == null)
                    {
                        status = false;
                        msj = "El periodo no es válido ";
                    }
                    else if (periodo_actual.ESTADO == "C")
                    {
                        status = false;
                        msj = "El periodo esta cerrado, favor comunicarse con su administrador!! ";
                    }

                    else
                    {
                        // Any existing row for this socio, period and TIPO_PAGO blocks the
                        // request. Because this action inserts exactly one such row when it
                        // succeeds, each socio can apply AHORRO once per period.
                        int aplicaciones_periodo = db.APLICACION_AHORRO
                        .Where(a => a.PERIODO.ToString() == periodo && a.TIPO_PAGO == dato_socio.TIPO_PAGO
                         && a.SOCIO == socio).Select(a => a.ROC).Count();

                        if (aplicaciones_periodo > 0)
                        {
                            status = false;
                            msj = "El socio ya hizo uso de su derecho de aplicar ahorros a su deudas en este periodo!";
                        }
                        else if (total_ptmo > Convert.ToDouble(ahorros))
                        {
                            // Example: loan amount 3000 plus CUOTA_AHORRO 200 gives 3200. This
                            // passes with a balance of 5000 and is rejected with 3100.
                            status = false;
                            msj = "El socio no puede aplicar sus ahorros, porque son menores al total de sus deudas.";
                        }
                        else
                        {
                            // The cap here is always 25%, with no 90% case for socios without
                            // loans. Example: a balance of 4000 allows up to 1000.
                            mon_cubre = Convert.ToDouble(ahorros) * 0.25;
                        
                            // The comparison is strictly less than, so tot_aplicar equal to the
                            // cap is accepted. The message shows the cap with double's default
                            // formatting, not rounded.
                            if (mon_cubre < Convert.ToDouble(tot_aplicar))
                            {
                                status = false;
                                msj = "Sus ahorros solo pueden cubrir: " + mon_cubre + ",  sobre el total.";
                            }
                            else
                            {
                                decimal monto_interes_ptmo = 0;
                                decimal monto_interes_ptmo2 = 0;
                                decimal monto = 0;
                                decimal monto_prox_periodo = 0;
                                decimal monto_prox_periodo2 = 0;
                                int diasPermitidos = 1;
                                string per = "";
                                DataRow dr = null;
                                DataTable tb = new DataTable();
                                tb.Columns.Add("ID", typeof(int));
                                tb.Columns.Add("CUOTA", typeof(decimal));
                                tb.Columns.Add("AMORTIZACION", typeof(decimal));
                                tb.Columns.Add("INTERES", typeof(decimal));
                                tb.Columns.Add("CANT_CUOTA", typeof(int));
                                tb.Columns.Add("USUARIO_MODIFICACION", typeof(string));
                                tb.Columns.Add("FECHA_MODIFICACION", typeof(DateTime));
                                tb.Columns.Add("PAGADA", typeof(string));
                                tb.Columns.Add("FECHA_PAGO", typeof(DateTime));
                                tb.Columns.Add("USUARIO_PAGO", typeof(string));
                                tb.Columns.Add("ROC", typeof(int));
                                tb.Columns.Add("TRANSACCION_CAJA", typeof(int));
                                tb.Columns.Add("PRESTAMO", typeof(int));
                                tb.Columns.Add("PERIODO", typeof(string));
                                tb.Columns.Add("ROW", typeof(string));

                                // DIAS is read once for the socio and divides 365 for every loan.
                                // A zero DIAS throws inside the transaction, and that exception is
                                // not the one caught below.
                                var dias_pago = db.PERSONA.Where(t => t.ID == socio).Select(t => t.TIPO_PAGO1.DIAS).FirstOrDefault();

                                // Each loan is processed and committed in its own context and
                                // transaction. A failure on a later loan does not undo loans
                                // already committed. status ends as the outcome of the last loan,
                                // while msj keeps any earlier message.
                                foreach (var ptmo_aplicar in aplication)
                                {
                                    int pagosAnio = 0;
                                    // PRESTAMO in AhorroAplicacion is compared with the loan ID's
                                    // string form, as in AplicacionInteresDispensado.
                                    var datos_prestamo = db.PRESTAMO.Where(p => p.ID.ToString() == ptmo_aplicar.PRESTAMO).FirstOrDefault();

                                    // First selection of unpaid installments in ID order. It is
                                    // used only to look for one that is already on a pending
                                    // planilla.
                                    List<PRESTAMO_DETALLE> cuotas = db.PRESTAMO_DETALLE
                                    .Where(c => c.PAGADA == "N" && c.PRESTAMO.ToString() == ptmo_aplicar.PRESTAMO)
                                    .OrderBy(x => x.ID).Take(ptmo_aplicar.CANT_CUOTAS).ToList();

                                    // The paid count decides which installments still carry
                                    // interest, using the same one-year rule as the estimate.
                                    var cuotasPagadas = (from c
                                                      in db.PRESTAMO_DETALLE
                                                      where c.PAGADA == "S"
                                                      && c.PRESTAMO.ToString() == ptmo_aplicar.PRESTAMO
                                                      select new
                                                      {
                                                          c.ID,
                                                          c.CUOTA,
                                                          c.CANT_CUOTA,
                                                          c.AMORTIZACION,
                                                          c.INTERES
                                                      }).ToList();

                                    var fechaPagos3 = (from c
                                                       in db.PRESTAMO_DETALLE
                                                       where c.PRESTAMO.ToString() == ptmo_aplicar.PRESTAMO
                                                       select new
                                                       {
                                                           c.ID,
                                                           c.CUOTA,
                                                           c.CANT_CUOTA,
                                                           c.AMORTIZACION,
                                                           c.INTERES
                                                       }).ToList();

                                    var retiro = db.PRESTAMO.Where(r => r.ID.ToString() == ptmo_aplicar.PRESTAMO).Select(r => r.RETIRO).FirstOrDefault();

                                    // Looks for the first selected installment whose own period
                                    // has an unapplied planilla row for this socio. That
                                    // installment is left out of the payment because the payroll
                                    // is expected to collect it.
                                    int id_cuota_planilla = 0;
                                    foreach (var q in cuotas.ToList())
                                    {
                                        // The installment's date is mapped to its period
                                        // identifier with the loan's TIPO_PAGO, using mode 1 as
                                        // elsewhere.
                                        string periodo_cuota = db.spGetPeriodo(q.FECHA, datos_prestamo.TIPO_PAGO, 1)
                                        .FirstOrDefault();

                                        // The planilla header must be for the requested period and
                                        // the socio's TIPO_PAGO, while the detail row must match
                                        // the installment's period and the loan's TIPO_PAGO.
                                        var info_cuota_plani = (from c in db.PLANILLA
                                                                join d in db.PLANILLA_DETALLE
                                                                on new { c.PERIODO, c.TIPO_PAGO } equals new { d.PERIODO, d.TIPO_PAGO }
                                                                where c.PERIODO == periodo
                                                                && c.TIPO_PAGO == dato_socio.TIPO_PAGO
                                                                && c.APLICADO == "N"
                                                                && d.SOCIO == socio
                                                                && d.TIPO_PAGO == datos_prestamo.TIPO_PAGO
                                                                && d.PERIODO == periodo_cuota
                                                                select d).FirstOrDefault();

                                        // Only the first match is excluded. The break stops the
                                        // search, so later installments on other pending planillas
                                        // stay in the selection.
                                        if (info_cuota_plani != null)
                                        {
                                            id_cuota_planilla = q.ID;
                                            break;
                                        }
                                        else
                                        {
                                            id_cuota_planilla = 0;
                                        }
                                    }

                                    // The re-query excludes the installment found and still takes
                                    // CANT_CUOTAS rows, so the next unpaid installment takes its
                                    // place. Example: IDs 101, 102, 103, CANT_CUOTAS 2, and 102 on
                                    // a pending planilla select 101 and 103. With no match the ID
                                    // is 0, which excludes nothing unless an installment has that
                                    // ID.
                                    cuotas = db.PRESTAMO_DETALLE
                                  .Where(c => c.PAGADA == "N" && c.PRESTAMO.ToString() == ptmo_aplicar.PRESTAMO  && c.ID != id_cuota_planilla)
                                  .OrderBy(x => x.ID).Take(ptmo_aplicar.CANT_CUOTAS).ToList();

                                    // Nothing to pay for this loan. The loop continues with the
                                    // next loan, and nothing is written for this one.
                                    if (cuotas.Count <= 0)
                                    {
                                        status = false;
                                        msj = "No hay cuotas que aplicar, favor verificar las planillas del periodo";
                                    }

                                    else
                                    {
                                        // Receipt number source: the CAJA consecutive row for the
                                        // PTA_CAJA transaction, falling back to the CAJA row with
                                        // no transaction.
                                        var roc = db.CONSECUTIVOS.Where(x => x.TIPO == "CAJA" && x.TRANSACCION == (int)EnumTransaccionCaja.PTA_CAJA)
                                        .Select(p => p.ULTIMO_VALOR).FirstOrDefault();

                                        /*Si es nulo, se accesa al otro registro*/
                                        if (roc == null)
                                        {
                                            roc = db.CONSECUTIVOS.Where(x => x.TIPO == "CAJA" && x.TRANSACCION == null)
                                           .Select(p => p.ULTIMO_VALOR).FirstOrDefault();
                                        }

                                        // After the first loan has saved its receipt, cons holds
                                        // that roc. Later loans reuse it even though the
                                        // consecutive has already been advanced, so every line
                                        // lands on one receipt.
                                        if (cons != "")
                                        {
                                            roc = cons;
                                        }

                                        // No consecutive configured: this loan is skipped with a
                                        // message, and the loop still moves on to any remaining
                                        // loans.
                                        if (string.IsNullOrEmpty(roc))
                                        {
                                            status = false;
                                            msj = "Debe configurar un consecutivo para la Caja";
                                        }

                                        else
                                        {
                                            tb.Clear();
                                            // A fresh context gives the transaction its own
                                            // connection and change tracker, separate from the db
                                            // field used for the reads above.
                                            using (var entity = new QuadeVanEntities())
                                            {
                                                // The receipt uses the loan's TIPO_PAGO, today's
                                                // exchange rate from GetTipoCambio and the whole
                                                // tot_aplicar in the DOLAR field. It is built for
                                                // every loan but added only when cons is still
                                                // empty.
                                                var caja = new CAJA
                                                {
                                                    ID = roc,
                                                    CONSECUTIVO = "RECUPERACION",
                                                    TRANSACCION = (int)EnumTransaccionCaja.PTA_CAJA,
                                                    FONDO = 7,
                                                    TIPO_CAMBIO = SolicitudLogic.GetTipoCambio(DateTime.Now),
                                                    SOCIO = socio,
                                                    CORDOBA = 0,
                                                    DOLAR = tot_aplicar,
                                                    NUMERO_DEPOSITO = "00001",
                                                    FECHA_DEPOSITO = DateTime.Now,
                                                    CONCEPTO = "Aplicación de Ahorro " + motivo,
                                                    ANULADA = "N",
                                                    USUARIO_CREACION = User.Identity.GetUserName(),
                                                    FECHA_CREACION = DateTime.Now,
                                                    FECHA_TRANSACCION = DateTime.Now,
                                                    TIPO = "R",
                                                    TIPO_PAGO = datos_prestamo.TIPO_PAGO
                                                };

                                                var aplicacion_ahorro = new APLICACION_AHORRO
                                                {
                                                    PERIODO = periodo,
                                                    TIPO_PAGO = datos_prestamo.TIPO_PAGO,
                                                    SOCIO = socio,
                                                    ROC = roc,
                                                    TRANSACCION_CAJA = (int)EnumTransaccionCaja.PTA_CAJA,
                                                    CONSECUTIVO = "RECUPERACION"
                                                };

                                                // Every SaveChanges inside runs in this transaction.
                                                // An exception other than
                                                // DbEntityValidationException leaves the using block
                                                // without Commit, and disposing the transaction
                                                // rolls the loan's writes back.
                                                using (var transaction = entity.Database.BeginTransaction())
                                                {
                                                    try
                                                    {

                                                        /*Un solo recibo, aplicación y débito de ahorro para todos los préstamos*/
                                                        if (cons == "")
                                                        {
                                                            // The header, the application row, the consecutive
                                                            // update and the AHORRO debit happen once per
                                                            // request, guarded by cons being empty.
                                                            entity.CAJA.Add(caja);
                                                            entity.SaveChanges();

                                                            // cons is set right after the receipt is saved but
                                                            // before the commit. If this first loan then fails
                                                            // validation, cons still holds a roc whose receipt
                                                            // was rolled back.
                                                            cons = roc;

                                                            entity.APLICACION_AHORRO.Add(aplicacion_ahorro);
                                                            entity.SaveChanges();

                                                            // The next value comes from ProximoCodigo with roc
                                                            // and its length plus one, and is stored in the
                                                            // CONSECUTIVOS row named "RECUPERACION". That row
                                                            // can differ from the one roc was read from.
                                                            var proximo_roc = SolicitudLogic.ProximoCodigo(roc, roc.Length + 1);

                                                            var consecutivo = entity.CONSECUTIVOS.Where(p => p.CONSECUTIVO == "RECUPERACION").FirstOrDefault();

                                                            entity.Entry(consecutivo).State = EntityState.Modified;

                                                            consecutivo.ULTIMO_VALOR = proximo_roc;

                                                            entity.SaveChanges();

                                                            // An "S" AHORRO_DETALLE row for the whole
                                                            // tot_aplicar, with EXTRAORDINARIO false, is posted
                                                            // alongside the balance reduction. Entries with
                                                            // TRANSACCION "E" and EXTRAORDINARIO false are what
                                                            // GetDatoSocio looks for; this "S" row does not
                                                            // match them.
                                                            var ahorro_detalle = new AHORRO_DETALLE
                                                            {
                                                                AHORRO = ahorro_id,
                                                                TRANSACCION = "S",
                                                                MONTO = tot_aplicar,
                                                                MONEDA = 1,
                                                                CONSECUTIVO = "RECUPERACION",
                                                                TRANSACCION_CAJA = (int)EnumTransaccionCaja.PTA_CAJA,
                                                                FECHA_TRANSACCION = DateTime.Now,
                                                                EXTRAORDINARIO = false,
                                                                USUARIO_TRANSACCION = User.Identity.GetUserName(),
                                                                ROC = roc,
                                                                PERIODO = periodo,
                                                                TIPO_PAGO = datos_prestamo.TIPO_PAGO,
                                                                CONCEPTO = "Aplicación de Ahorro " + motivo
                                                            };

                                                            entity.AHORRO_DETALLE.Add(ahorro_detalle);
                                                            // The balance is reduced in the same SaveChanges as
                                                            // the AHORRO_DETALLE row, so both are kept or rolled
                                                            // back together.
                                                            entity.AHORRO.Find(ahorro_id).SALDO_ACTUAL -= tot_aplicar;
                                                            entity.SaveChanges();
                                                        }

                                                        // Same formula as in the estimate: a DIAS of 15
                                                        // gives 24 payments a year.
                                                        pagosAnio = 365 / Convert.ToInt32(dias_pago);

                                                        // The boundary here is greater than or equal, while
                                                        // AplicacionInteresDispensado uses strictly greater.
                                                        // At exactly pagosAnio paid installments this path
                                                        // treats every selected installment as amortisation
                                                        // only.
                                                        if (cuotasPagadas.Count >= pagosAnio)
                                                        {

                                                            foreach (var q in cuotas)
                                                            {

                                                                // Past the first year each installment is settled
                                                                // for its AMORTIZACION alone, with INTERES 0.
                                                                // SALDO_ACTUAL copies the installment's
                                                                // SALDO_PRINCIPAL.
                                                                var caja_detalle = new CAJA_DETALLE
                                                                {
                                                                    TRANSACCION_CAJA = (int)EnumTransaccionCaja.PTA_CAJA,
                                                                    CONSECUTIVO = "RECUPERACION",
                                                                    ID_CAJA = roc,
                                                                    CUOTA = q.CANT_CUOTA,
                                                                    CANTIDAD = q.AMORTIZACION,
                                                                    INTERES = 0,
                                                                    SALDO_ACTUAL = q.SALDO_PRINCIPAL,
                                                                    PRESTAMO = q.PRESTAMO,
                                                                    PERIODO = periodo,
                                                                    TIPO_PAGO = datos_prestamo.TIPO_PAGO
                                                                };

                                                                entity.CAJA_DETALLE.Add(caja_detalle);

                                                                entity.SaveChanges();

                                                                // The installment is re-read through the
                                                                // transaction's context so the change is tracked
                                                                // there, not by db, which loaded q.
                                                                var p = entity.PRESTAMO_DETALLE.Find(q.ID);

                                                                entity.Entry(p).State = EntityState.Modified;

                                                                p.PAGADA  = "S";
                                                                p.FECHA_PAGO  = DateTime.Now;
                                                                p.USUARIO_PAGO  = User.Identity.GetUserName();
                                                                p.ROC  = roc;
                                                                p.CONSECUTIVO  = "RECUPERACION";
                                                                p.TRANSACCION_CAJA  = (int)EnumTransaccionCaja.PTA_CAJA;
                                                                /*Indica que el detalle no le 
                                                                 aplica interés, porque es una amortizacion extraordinaria*/
                                                                p.APLICA_INTERES = false;

                                                                entity.SaveChanges();
                                                            }
                                                        }

                                                        else
                                                        {
                                                            // count starts at the installments already paid and
                                                            // grows by one per selected installment, giving each
                                                            // one its position in the loan.
                                                            int count = cuotasPagadas.Count();
                                                            
                                                            // RETIRO "S" settles every selected installment as
                                                            // amortisation only, without the one-year count, and
                                                            // clears APLICA_INTERES on each.
                                                            if (retiro == "S")
                                                            {

                                                                foreach (var q in cuotas)
                                                                {
                                                                    count = count + 1;

                                                                        var caja_detalle = new CAJA_DETALLE
                                                                        {
                                                                            TRANSACCION_CAJA = (int)EnumTransaccionCaja.PTA_CAJA,
                                                                            CONSECUTIVO = "RECUPERACION",
                                                                            ID_CAJA = roc,
                                                                            CUOTA = q.CANT_CUOTA,
                                                                            CANTIDAD = q.AMORTIZACION,
                                                                            INTERES = 0,
                                                                            SALDO_ACTUAL = q.SALDO_PRINCIPAL,
                                                                            PRESTAMO = q.PRESTAMO,
                                                                            PERIODO = periodo,
                                                                            TIPO_PAGO = datos_prestamo.TIPO_PAGO
                                                                        };

                                                                        entity.CAJA_DETALLE.Add(caja_detalle);

                                                                        entity.SaveChanges();


                                                                        //UPDATE PRESTAMO_DETALLE
                                                                        var p = entity.PRESTAMO_DETALLE.Find(q.ID);

                                                                        entity.Entry(p).State = EntityState.Modified;

                                                                        p.PAGADA = "S";
                                                                        p.FECHA_PAGO = DateTime.Now;
                                                                        p.USUARIO_PAGO = User.Identity.GetUserName();
                                                                        p.ROC = roc;
                                                                        p.CONSECUTIVO = "RECUPERACION";
                                                                        p.TRANSACCION_CAJA = (int)EnumTransaccionCaja.PTA_CAJA;
                                                                        /*Indica que el detalle no le 
                                                                     aplica interés, porque es una amortizacion extraordinaria*/
                                                                        p.APLICA_INTERES = false;

                                                                        entity.SaveChanges();
                                                                }

                                                            }

                                                            else
                                                            {
                                                                foreach (var q in cuotas)
                                                                {
                                                                    count = count + 1;

                                                                    // Installments still inside the first pagosAnio
                                                                    // positions are paid in full. For example, with
                                                                    // pagosAnio 24 and 22 already paid, positions 23 and
                                                                    // 24 take this branch.
                                                                    if (count <= pagosAnio)
                                                                    {

                                                                        // CANTIDAD is the full CUOTA and INTERES is charged.
                                                                        // APLICA_INTERES is left as it was on these rows.
                                                                        var caja_detalle = new CAJA_DETALLE
                                                                        {
                                                                            TRANSACCION_CAJA = (int)EnumTransaccionCaja.PTA_CAJA,
                                                                            CONSECUTIVO = "RECUPERACION",
                                                                            ID_CAJA = roc,
                                                                            CUOTA = q.CANT_CUOTA,
                                                                            CANTIDAD = q.CUOTA,
                                                                            INTERES = q.INTERES,
                                                                            SALDO_ACTUAL = q.SALDO_PRINCIPAL,
                                                                            PRESTAMO = q.PRESTAMO,
                                                                            PERIODO = periodo,
                                                                            TIPO_PAGO = datos_prestamo.TIPO_PAGO
                                                                        };

                                                                        entity.CAJA_DETALLE.Add(caja_detalle);

                                                                        entity.SaveChanges();

                                                                        //UPDATE PRESTAMO_DETALLE
                                                                        var p = entity.PRESTAMO_DETALLE.Find(q.ID);

                                                                        entity.Entry(p).State = EntityState.Modified;

                                                                        p.PAGADA = "S";
                                                                        p.FECHA_PAGO = DateTime.Now;
                                                                        p.USUARIO_PAGO = User.Identity.GetUserName();
                                                                        p.ROC = roc;
                                                                        p.CONSECUTIVO = "RECUPERACION";
                                                                        p.TRANSACCION_CAJA = (int)EnumTransaccionCaja.PTA_CAJA;

                                                                        entity.SaveChanges();
                                                                    }

                                                                    else
                                                                    {

                                                                        // Positions beyond pagosAnio, such as 25 and 26 in
                                                                        // the example, are paid as amortisation only, with
                                                                        // interest dropped and APLICA_INTERES set to false.
                                                                        var caja_detalle = new CAJA_DETALLE
                                                                        {
                                                                            TRANSACCION_CAJA = (int)EnumTransaccionCaja.PTA_CAJA,
                                                                            CONSECUTIVO = "RECUPERACION",
                                                                            ID_CAJA = roc,
                                                                            CUOTA = q.CANT_CUOTA,
                                                                            CANTIDAD = q.AMORTIZACION,
                                                                            INTERES = 0,
                                                                            SALDO_ACTUAL = q.SALDO_PRINCIPAL,
                                                                            PRESTAMO = q.PRESTAMO,
                                                                            PERIODO = periodo,
                                                                            TIPO_PAGO = datos_prestamo.TIPO_PAGO
                                                                        };

                                                                        entity.CAJA_DETALLE.Add(caja_detalle);

                                                                        entity.SaveChanges();

                                                                        //UPDATE PRESTAMO_DETALLE
                                                                        var p = entity.PRESTAMO_DETALLE.Find(q.ID);

                                                                        entity.Entry(p).State = EntityState.Modified;

                                                                        p.PAGADA = "S";
                                                                        p.FECHA_PAGO = DateTime.Now;
                                                                        p.USUARIO_PAGO = User.Identity.GetUserName();
                                                                        p.ROC =roc;
                                                                        p.CONSECUTIVO = "RECUPERACION";
                                                                        p.TRANSACCION_CAJA = (int)EnumTransaccionCaja.PTA_CAJA;
                                                                        /*Indica que el detalle no le 
                                                                     aplica interés, porque es una amortizacion extraordinaria*/
                                                                        p.APLICA_INTERES = false;

                                                                        entity.SaveChanges();
                                                                    }
                                                                }


                                                            }
                                                        }

                                                        // status is set just before Commit. A commit failure
                                                        // would leave it true, but that exception is not
                                                        // caught here.
                                                        status = true;
                                                        transaction.Commit();
                                                    }
                                                    catch (DbEntityValidationException er)
                                                    {
                                                        // Rollback undoes this loan's writes. Loans
                                                        // committed earlier in the loop stay written.
                                                        transaction.Rollback();
                                                        foreach (var eve in er.EntityValidationErrors)
                                                        {
                                                            var entry = eve.Entry;
                                                            var name = entry.Entity.GetType().Name;

                                                            foreach (var ve in eve.ValidationErrors)
                                                            {
                                                                var message = string.Format("Error '{0}' occurred in {1} at {2}",
                                                                ve.ErrorMessage, name, ve.PropertyName);

                                                                msj += message;

                                                            }
                                                        }

                                                        status = false;

                                                        // Returns at once, so any remaining loans are not
                                                        // processed. This response carries only status and
                                                        // message, without proposito or cons.
                                                        return new JsonResult()
                                                        {
                                                            Data = new
                                                            {
                                                                status = status,
                                                                message = msj
                                                            }
                                                        };
                                                    }
                                                }
                                            }
                                        }

                                    }

                                }

                            }


                        }
                    }
                }
                else
                {
                    status = false;
                    msj = "Debe seleccionar los préstamos a cancelar/abonar";
                }
            }
            else
            {
                status = false;
                msj = "Verificar la información enviada";
            }

            // proposito is always "RECUPERACION". cons is the shared roc when at least one receipt
            // was saved and empty otherwise.
            return new JsonResult()
            {
                Data = new
                {
                    status = status,
                    message = msj,
                    proposito="RECUPERACION",
                    cons = cons
                }
            };
        }

        /// <summary>
        /// Posts an AHORRO withdrawal paid by cheque. It uses the same period, once-per-period and
        /// debt checks as AplicacionAhorroPtmo, but settles no installments. The cap is 90% of the
        /// balance when the loan amount is 0 and 25% otherwise. Receipt, application row,
        /// consecutive update and AHORRO debit are written in one transaction.
        /// </summary>
        [HttpPost]
        public JsonResult RetiroAhorroChk(int socio, string periodo, 
            decimal tot_aplicar, string motivo, string cheque)
        {
            bool status = false;
            string msj = "";
            string cons = "";
            string proposito = "RECUPERACION";

            if (ModelState.IsValid)
            {
                    // As in AplicacionAhorroPtmo, an unknown socio makes dato_socio null, and the
                    // period query throws.
                    var dato_socio = db.PERSONA.Where(s => s.ID == socio).FirstOrDefault();

                    var periodo_actual = db.PERIODO.Where(p => p.TIPO_PAGO == dato_socio.TIPO_PAGO && p.ID ==
                    periodo).FirstOrDefault();

                    var ahorros = Convert.ToDouble(SolicitudLogic.Ahorros(socio));
                    var ptmo = Convert.ToDouble(SolicitudLogic.MontoPrestamo(socio));
                    var descuento_ahorro = Convert.ToDouble(dato_socio.CUOTA_AHORRO);
                    var total_ptmo = ptmo + descuento_ahorro;
                    var ahorro_id = db.AHORRO.Where(a => a.SOCIO == socio).Select(a => a.ID).FirstOrDefault();

                    double mon_cubre = 0;

                    if (periodo_actual == null)
                    {
                        status = false;
                        msj = "El periodo no es válido ";
                    }
                    else if (periodo_actual.ESTADO == "C")
                    {
                        status = false;
                        msj = "El periodo esta cerrado, favor comunicarse con su administrador!! ";
                    }

                    else
                    {
                        int aplicaciones_periodo = db.APLICACION_AHORRO
                        .Where(a => a.PERIODO.ToString() == periodo && a.TIPO_PAGO == dato_socio.TIPO_PAGO
                         && a.SOCIO == socio).Select(a => a.ROC).Count();

                        if (aplicaciones_periodo > 0)
                        {
                            status = false;
                            msj = "El socio ya hizo uso de su derecho de aplicar ahorros a su deudas en este periodo!";
                        }
                        else if (total_ptmo > Convert.ToDouble(ahorros))
                        {
                            status = false;
                            msj = "El socio no puede aplicar sus ahorros, porque son menores al total de sus deudas.";
                        }
                        else
                        {
                            // Example: a balance of 2000 allows 1800 with no loans and 500
                            // otherwise. Reaching here already needs the balance to cover loan
                            // amount plus CUOTA_AHORRO.
                            if (ptmo == 0)
                            {
                                mon_cubre = Convert.ToDouble(ahorros) * 0.9;
                            }
                            else
                            {
                                mon_cubre = Convert.ToDouble(ahorros) * 0.25;
                            }

                            if (mon_cubre < Convert.ToDouble(tot_aplicar))
                            {
                                status = false;
                                msj = "Sus ahorros solo pueden cubrir: " + mon_cubre + ",  sobre el total.";
                            }
                            else
                            {
                                var tipo_pago = db.PERSONA.Where(t => t.ID == socio).Select(t => t.TIPO_PAGO1.DIAS).FirstOrDefault();

                                // The consecutive row is the CAJA row with TRANSACCION 9, falling
                                // back to the CAJA row with no transaction. The whole row is kept
                                // because its CONSECUTIVO name and ULTIMO_VALOR both label the
                                // receipt.
                                var consec_particular = db.CONSECUTIVOS.Where(x => x.TIPO == "CAJA" && x.TRANSACCION == 9)
                                            .FirstOrDefault();

                                /*Si es nulo, se accesa al otro registro*/
                                if (consec_particular == null)
                                {
                                    consec_particular = db.CONSECUTIVOS.Where(x => x.TIPO == "CAJA" && x.TRANSACCION == null)
                                   .FirstOrDefault();
                                }

                                if (consec_particular == null)
                                {
                                    status = false;
                                    msj = "Debe configurar un consecutivo para la Caja";
                                }

                                else
                                {
                                    using (var entity = new QuadeVanEntities())
                                    {
                                        // The receipt uses the socio's TIPO_PAGO and stores the
                                        // cheque text as NUMERO_DEPOSITO, with tot_aplicar in the
                                        // DOLAR field.
                                        var caja = new CAJA
                                        {
                                            ID = consec_particular.ULTIMO_VALOR,
                                            CONSECUTIVO = consec_particular.CONSECUTIVO,
                                            TRANSACCION = 9,
                                            FONDO = 7,
                                            TIPO_CAMBIO = SolicitudLogic.GetTipoCambio(DateTime.Now),
                                            SOCIO = socio,
                                            CORDOBA = 0,
                                            DOLAR = tot_aplicar,
                                            NUMERO_DEPOSITO = cheque,
                                            FECHA_DEPOSITO = DateTime.Now,
                                            CONCEPTO = "Aplicación de Ahorro por cheque " + motivo,
                                            ANULADA = "N",
                                            USUARIO_CREACION = User.Identity.GetUserName(),
                                            FECHA_CREACION = DateTime.Now,
                                            FECHA_TRANSACCION = DateTime.Now,
                                            TIPO = "R",
                                            TIPO_PAGO = dato_socio.TIPO_PAGO
                                        };

                                        var aplicacion_ahorro = new APLICACION_AHORRO
                                        {
                                            PERIODO = periodo,
                                            TIPO_PAGO = dato_socio.TIPO_PAGO,
                                            SOCIO = socio,
                                            ROC = consec_particular.ULTIMO_VALOR,
                                            TRANSACCION_CAJA = 9,
                                            CONSECUTIVO =consec_particular.CONSECUTIVO
                                        };

                                        // All writes share this transaction. Exceptions other than
                                        // DbEntityValidationException escape it uncommitted and
                                        // are rolled back when it is disposed.
                                        using (var transaction = entity.Database.BeginTransaction())
                                        {
                                            try
                                            {

                                                entity.CAJA.Add(caja);
                                                entity.SaveChanges();

                                                // cons and proposito are copied from the consecutive
                                                // row before the commit and returned to the client
                                                // to identify the receipt.
                                                cons = consec_particular.ULTIMO_VALOR;
                                                proposito = consec_particular.CONSECUTIVO;

                                                entity.APLICACION_AHORRO.Add(aplicacion_ahorro);
                                                entity.SaveChanges();

                                                // The consecutive is advanced in the same
                                                // transaction as the receipt, so a rollback also
                                                // leaves ULTIMO_VALOR unchanged. The row is re-read
                                                // by name through the transaction's context so the
                                                // update is tracked there.
                                                var proximo_roc = SolicitudLogic.ProximoCodigo(consec_particular.ULTIMO_VALOR, consec_particular.ULTIMO_VALOR.Length + 1);

                                                var consecutivo = entity.CONSECUTIVOS.Where(p => p.CONSECUTIVO == consec_particular.CONSECUTIVO).FirstOrDefault();

                                                entity.Entry(consecutivo).State = EntityState.Modified;

                                                consecutivo.ULTIMO_VALOR = proximo_roc;

                                                entity.SaveChanges();

                                                // The debit row records the cheque number in CHEQUE
                                                // and uses TRANSACCION "S" with EXTRAORDINARIO
                                                // false, like the installment path.
                                                var ahorro_detalle = new AHORRO_DETALLE
                                                {
                                                    AHORRO = ahorro_id,
                                                    TRANSACCION = "S",
                                                    MONTO = tot_aplicar,
                                                    MONEDA = 1,
                                                    CONSECUTIVO = consec_particular.CONSECUTIVO,
                                                    TRANSACCION_CAJA = 9,
                                                    FECHA_TRANSACCION = DateTime.Now,
                                                    EXTRAORDINARIO = false,
                                                    USUARIO_TRANSACCION = User.Identity.GetUserName(),
                                                    ROC = consec_particular.ULTIMO_VALOR,
                                                    PERIODO = periodo,
                                                    TIPO_PAGO = dato_socio.TIPO_PAGO,
                                                    CONCEPTO = "Aplicación de Ahorro via cheque " + motivo,
                                                    CHEQUE = cheque
                                                };

                                                entity.AHORRO_DETALLE.Add(ahorro_detalle);
                                                // The balance reduction and the AHORRO_DETALLE row
                                                // share one SaveChanges.
                                                entity.AHORRO.Find(ahorro_id).SALDO_ACTUAL -= tot_aplicar;
                                                entity.SaveChanges();

                                                status = true;
                                                transaction.Commit();

                                            }
                                            catch (DbEntityValidationException er)
                                            {
                                                transaction.Rollback();
                                                foreach (var eve in er.EntityValidationErrors)
                                                {
                                                    var entry = eve.Entry;
                                                    var name = entry.Entity.GetType().Name;

                                                    foreach (var ve in eve.ValidationErrors)
                                                    {
                                                        var message = string.Format("Error '{0}' occurred in {1} at {2}",
                                                        ve.ErrorMessage, name, ve.PropertyName);

                                                        msj += message;

                                                    }
                                                }

                                                status = false;

                                                // A validation failure returns only status and the
                                                // joined messages. Each message names the entity
                                                // type and the property that failed.
                                                return new JsonResult()
                                                {
                                                    Data = new
                                                    {
                                                        status = status,
                                                        message = msj
                                                    }
                                                };
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }

                   

                }
            else
            {
                status = false;
                msj = "Verificar la información enviada";
            }
            

           

            // On any rejection cons is empty and proposito keeps its initial "RECUPERACION" value.
            return new JsonResult()
            {
                Data = new
                {
                    status = status,
                    message = msj,
                    proposito = proposito,
                    cons = cons
                }
            };
        }

        /// <summary>
        /// These report actions each create a new report object with no parameters set and hand it
        /// to the view.
        /// </summary>
        public ActionResult FormatoCambioCuotaComite()
        {
            rptFormatCambioCuota_Comite reporte = new rptFormatCambioCuota_Comite();            
            return View(reporte);
        }

        public ActionResult FormatoCambioCuotaConsejo()
        {
            rptFormatCambioCuotaConsejo reporte = new rptFormatCambioCuotaConsejo();
            return View(reporte);
        }

        public ActionResult FormatAplicacionComite()
        {
            rptFormatAplicacionAhorro_Comite reporte = new rptFormatAplicacionAhorro_Comite();
            return View(reporte);
        }

        public ActionResult FormatAplicacionConsejo()
        {
            rptFormatAplicacionAhorro_Consejo reporte = new rptFormatAplicacionAhorro_Consejo();
            return View(reporte);
        }

        public ActionResult rptAsociadosSaldosAhorro()
        {            
            var reporte = new rptAsociadosSaldosAhorro();            
            return View(reporte);
        }

        public ActionResult rptRetiroAhorro()
        {
            var reporte = new rptRetiroAhorro();
            return View(reporte);
        }

        /// <summary>
        /// MVC calls this when the controller is released. It disposes the shared db context; the
        /// per-request contexts in the posting actions are disposed by their own using blocks.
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
