/*
 * Checks and stores loan applications for members, and runs a credit simulator over the same
 * rules. Create tests seniority, the guarantor, the term and a payment capacity of 40% of salary
 * before it inserts a PRESTAMO_SOLICITUD; Edit changes its state and may open an APROBACION
 * record. TablaAmortizacion builds an unsaved fixed-installment schedule from the PRESTAMO_CONFIG
 * row for the loan type and payment type. Create compares one installment of that schedule with
 * the member's capacity, while Disponibilidad_Credito sums the schedule and saves it as a
 * PRESTAMO_TEMP with detail rows. GetDatoSocio gathers a member's salary, balances, tier text and
 * period for the simulator. Reads go through one context created with the controller, inserts open
 * their own short-lived context, and the report actions pass period ranges or IDs to report
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Models;
using QuadeVan.Reports.Solicitud;
using Microsoft.AspNet.Identity;
using System.Net;
using QuadeVan.Models.LogicaNegocio;
using QuadeVan.Models.ViewModels;

namespace QuadeVan.Controllers
{
    /// <summary>
    /// Every action of the controller sits behind this attribute with Roles set to Administrador;
    /// what a refused caller receives is decided inside AccessDeniedAuthorize, not here.
    /// </summary>
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public class Prestamo_SolicitudController : Controller
    {
        /// <summary>
        /// Shared context for lookups, reads, Details, Edit GET and Delete, created with the
        /// controller and disposed in Dispose. Create, Edit POST and the simulator insert or update
        /// through their own new QuadeVanEntities, so entities tracked by this context take no part
        /// in those saves.
        /// </summary>
        private QuadeVanEntities db = new QuadeVanEntities();
        /// <summary>
        /// Helper instance kept as a field; Create declares locals named solped inside its insert
        /// blocks that hide this field there, and the controller reaches SolicitudLogic's members
        /// through the type name.
        /// </summary>
        SolicitudLogic solped = new SolicitudLogic();
        /// <summary>
        /// These lookup lists are replaced by fresh database reads in the constructor, so each
        /// controller instance starts with current copies and the empty initial lists are never
        /// seen by a view.
        /// </summary>
        List<REFERENCIA_PRESTAMO> _referenciaList = new List<REFERENCIA_PRESTAMO>();
        List<TIPO_PRESTAMO> _tipoprestamoList = new List<TIPO_PRESTAMO>();
        List<ESTADO_PRESTAMO> _estadoprestamoList = new List<ESTADO_PRESTAMO>();
        List<PERSONA> _personaList = new List<PERSONA>();
        List<TIPO_MONEDA> _monedaList = new List<TIPO_MONEDA>();

        /// <summary>
        /// Runs before any action, so every request to this controller, the JSON endpoints
        /// included, first makes five lookup queries and fills ViewBag. Views of this controller
        /// can then bind their dropdowns without loading the data themselves.
        /// </summary>
        public Prestamo_SolicitudController()
        {
            _referenciaList = db.REFERENCIA_PRESTAMO.ToList();
            _tipoprestamoList = db.TIPO_PRESTAMO.ToList();
            _personaList = db.PERSONA.ToList();
            // Only states with ID 2 or 5 are offered; the Edit POST receives the chosen ID as
            // ESTADO_PRESTAMO and gives state 2 extra handling, so changing this filter changes
            // which transitions the page can ask for.
            _estadoprestamoList = db.ESTADO_PRESTAMO.Where(e => e.ID == 2 || e.ID == 5).ToList();


            // The reference, loan-type and person lists go to ViewBag as plain entity lists,
            // leaving each view to build its own options, while the state list below is already a
            // SelectList keyed on ID with DESCRIPCION as text.
            ViewBag.ReferenciaList = _referenciaList;
            ViewBag.TipoPrestamoList = _tipoprestamoList;
            ViewBag.PersonaList = _personaList;
            ViewBag.EstadoPrestamoList = new SelectList(_estadoprestamoList, "ID", "DESCRIPCION");

            // The currency list is loaded after the ViewBag assignments above; order does not
            // matter here because each ViewBag entry is independent.
            _monedaList = db.TIPO_MONEDA.ToList();
            ViewBag.MonedaList = _monedaList;
        }

        /// <summary>
        /// Autocomplete source for the member field. Only people with no FECHA_BAJA are returned,
        /// each with salary, savings quota, payment type and months of service. The search text is
        /// matched with Contains against ID and NOMBRES joined by one space, so typing digits of an
        /// ID or part of a name both match, and the whole filter is translated into the database
        /// query because it sits before ToList.
        /// </summary>
        [HttpPost]
        public JsonResult BuscarSocio(string nombre)
        {
            List<AutoCompleteCustom> model = new List<AutoCompleteCustom>();

            // The months come from DbFunctions.DiffMonths between FECHA_INGRESO and now, evaluated
            // in the database; Create and the simulator compute the same kind of figure again
            // themselves when they test the 2, 12 and 36 month thresholds.
            model = db.PERSONA.Where(x => x.FECHA_BAJA == null).Select(a => new AutoCompleteCustom
            {
                Id = a.ID,
                Empleado = a.NO_EMPLEADO,
                Cedula = a.CEDULA,
                Name = a.ID + " " + a.NOMBRES,
                Salario = a.SALARIO,
                Cuota = a.CUOTA_AHORRO,
                Tipo_Pago = a.TIPO_PAGO,
                antiguedad = DbFunctions.DiffMonths(a.FECHA_INGRESO, DateTime.Now)
            }).Where(z => z.Name.Contains(nombre)).ToList();

            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same active-person search as BuscarSocio, without salary, quota or payment type. Name
        /// joins ID and NOMBRES with two spaces here, so a search such as "12 Ana" with one space
        /// matches a member in BuscarSocio but the same person is not matched by that text in this
        /// search.
        /// </summary>
        [HttpPost]
        public JsonResult BuscarFiador(string nombre)
        {
            List<AutoCompleteCustom> model = new List<AutoCompleteCustom>();

            model = db.PERSONA.Where(x => x.FECHA_BAJA == null).Select(a => new AutoCompleteCustom
            {
                Id = a.ID,
                Empleado = a.NO_EMPLEADO,
                Cedula = a.CEDULA,
                Name = a.ID + "  " + a.NOMBRES,
                antiguedad = DbFunctions.DiffMonths(a.FECHA_INGRESO, DateTime.Now)
            }).Where(z => z.Name.Contains(nombre)).ToList();

            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Lists every application with its ESTADO_PRESTAMO navigation loaded by Include in the
        /// same query, so the view can show state descriptions without one query per row.
        /// </summary>
        public ActionResult Index()
        {
            var pRESTAMO_SOLICITUD = db.PRESTAMO_SOLICITUD.Include(p => p.ESTADO_PRESTAMO);
            return View(pRESTAMO_SOLICITUD.ToList());
        }

        /// <summary>
        /// A missing id answers 400 and an id with no row answers 404 before any view is rendered;
        /// Find looks in the shared context first and then in the database.
        /// </summary>
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            PRESTAMO_SOLICITUD pRESTAMO_SOLICITUD = db.PRESTAMO_SOLICITUD.Find(id);
            if (pRESTAMO_SOLICITUD == null)
            {
                return HttpNotFound();
            }
            return View(pRESTAMO_SOLICITUD);
        }

        /// <summary>
        /// Renders the empty application form; its dropdown data was already placed in ViewBag by
        /// the constructor.
        /// </summary>
        public ActionResult Create()
        {
            return View();
        }

        /// <summary>
        /// Validates one application step by step and inserts it only when every check for its loan
        /// type passes. Each failed check appends its own text to msg and leaves succes false. Loan
        /// types 1, 2 and 3 each have their own branch; any other type matches none, so the reply
        /// has r false and at most the exchange-rate notice in m. The JSON reply carries r, m and
        /// prestamoKey, which is the new application ID or 0.
        /// </summary>
        [HttpPost]
        public JsonResult Create(SolicitudViewModel solicitud)
        {

            bool succes = false;
            string msg = "";
            int prestamoId = 0;
            // diferencia_25_mayor holds 40% of the salary and diferencia_25_menor the sum of
            // savings quota, loan debt and contributions; capacidad_pago is their difference and
            // is what one installment must not exceed.
            double diferencia_25_mayor;
            double diferencia_25_menor;
            double capacidad_pago;
            decimal tipoCambio;
            double diferencia = 0;
            // amortizacion sums every installment of the schedule and cuotaFija keeps the last
            // one; TablaAmortizacion gives all rows the same CUOTA, so the last installment equals
            // any other, and only cuotaFija enters the capacity test.
            decimal amortizacion = 0;
            double cuotaFija = 0;
            DateTime fecha_inicio;

            System.Data.DataTable Tabla_Amortizacion = new System.Data.DataTable();
            
             if (ModelState.IsValid)
             {
                if (!string.IsNullOrEmpty(solicitud.SOCIO.ToString()))
                {
                    if (!string.IsNullOrEmpty(solicitud.FIADOR.ToString()))
                    {
                        // The member and guarantor IDs are kept as text and compared as text
                        // further down; equal numbers always give equal strings, so the comparison
                        // behaves like an ID comparison.
                        string socio = solicitud.SOCIO.ToString();
                        string fiador = solicitud.FIADOR.ToString();
                        var tipo = solicitud.TIPO_PRESTAMO;

                        cuotaFija = 0;

                        // Member seniority is counted in months from FECHA_INGRESO to the
                        // application's FECHA_SOLICITUD, while the guarantor's below is counted up
                        // to the current time, so a back-dated application can give the member
                        // fewer months than today's count.
                        var antiguedad = db.PERSONA.Where(x => x.ID.ToString() == socio).Select(s => new
                        {
                            Antiguedad = DbFunctions.DiffMonths(s.FECHA_INGRESO, solicitud.FECHA_SOLICITUD)
                        }).FirstOrDefault();

                        // If no PERSONA row has the member's ID, FirstOrDefault returns null and
                        // this statement throws, so the request ends in an error instead of a JSON
                        // reply.
                        int Antiguedad_Soc = int.Parse(antiguedad.Antiguedad.ToString());

                        var antiguedad_fiador = db.PERSONA.Where(x => x.ID == solicitud.FIADOR).Select(s => new
                        {
                            Antiguedad = DbFunctions.DiffMonths(s.FECHA_INGRESO, DateTime.Now)
                        }).FirstOrDefault();

                        // Same conversion for the guarantor; a guarantor ID with no PERSONA row
                        // also gives null and throws before any branch runs.
                        int Antiguedad_Fiador = int.Parse(antiguedad_fiador.Antiguedad.ToString());

                        // The member's totals are read once before the branches so every loan type
                        // sees the same figures: ahorros decides whether the savings multiple is
                        // positive, while deuda and aportacion are deducted from 40% of the
                        // salary.
                        decimal ahorros = QuadeVan.Models.LogicaNegocio.SolicitudLogic.Ahorros(solicitud.SOCIO);
                        decimal aportacion = QuadeVan.Models.LogicaNegocio.SolicitudLogic.Aportaciones(solicitud.SOCIO);
                        decimal deuda = QuadeVan.Models.LogicaNegocio.SolicitudLogic.MontoPrestamo(solicitud.SOCIO);
                        decimal deudaRes = QuadeVan.Models.LogicaNegocio.SolicitudLogic.MontoPrestamoRes(solicitud.SOCIO);
                        int cantPrestamo = QuadeVan.Models.LogicaNegocio.SolicitudLogic.CantPrestamo(solicitud.SOCIO);
                        int cantPresRes = QuadeVan.Models.LogicaNegocio.SolicitudLogic.CantPrestamoRes(solicitud.SOCIO);

                        double pp = 0;
                        capacidad_pago = 0;

                        // This is the sale rate of an exchange-rate row dated today, matched by
                        // year, month and day so the time part is ignored. The
                        // rate is not read again after this check.
                        tipoCambio = db.TIPO_CAMBIO.Where(t => t.FECHA.Year == DateTime.Now.Year && t.FECHA.Month == DateTime.Now.Month && t.FECHA.Day == DateTime.Now.Day).Select(t => t.VENTA).FirstOrDefault();

                        if (tipoCambio <= 0)
                        {
                            tipoCambio = 1;
                            msg += "No han ingresado el tipo de cambio del día";
                        }

                        // The period must match both the chosen ID and the member's payment type;
                        // with no match FECHA_HASTA takes the default DateTime and the schedule is
                        // dated from it.
                        var fecha_pago = db.PERIODO.Where(p => p.ID == solicitud.PERIODO && p.TIPO_PAGO == solicitud.TIPO_PAGO).Select(p => p.FECHA_HASTA).FirstOrDefault();
                        // DIAS for the payment type is both the gap before the first payment here
                        // and the gap between later rows inside TablaAmortizacion.
                        var Cant_dias = db.TIPO_PAGO.Where(t => t.ID == solicitud.TIPO_PAGO).Select(t => t.DIAS).FirstOrDefault();

                        // The first payment date is the period end plus DIAS; with DIAS 15 it
                        // falls 15 days after the period closes, and that date becomes FECHA of
                        // the first schedule row.
                        fecha_inicio = fecha_pago.AddDays(Convert.ToDouble(Cant_dias));
                       

                        // Identical member and guarantor IDs skip every loan-type branch and end
                        // in the ModelState error and message at the bottom; all type checks lie
                        // inside this test.
                        if (socio != fiador)
                        {

                            // Type 1 needs at least 12 months of member seniority, at least 36
                            // months of guarantor seniority and fewer than 2 counted applications
                            // for the same member and guarantor, then the term and capacity tests.
                            if (tipo == 1)
                            {
                                if (Antiguedad_Soc >= 12)
                                {
                                    if (Antiguedad_Fiador >= 36)
                                    {
                                        // Counts this member-guarantor pair's applications in
                                        // state 1, 2, 4 or 6 that also have a PRESTAMO row whose
                                        // ESTADO is not 7; the Contains subquery runs inside the
                                        // same SQL, and an application with no PRESTAMO row yet is
                                        // not counted.
                                        var cant_fiador = db.PRESTAMO_SOLICITUD.Where(x => x.SOCIO == solicitud.SOCIO && x.FIADOR == solicitud.FIADOR && (x.ESTADO == 1 || x.ESTADO == 2 || x.ESTADO == 4 || x.ESTADO == 6)).Where(s => db.PRESTAMO.Where(p => p.ESTADO != 7).Select(p => p.SOLICITUD).Contains(s.ID)).Count();

                                        // With 0 or 1 counted applications the request goes on; 2
                                        // or more end with the guarantor message.
                                        if (cant_fiador < 2)
                                        {

                                            // Looks up the config row for this loan type and
                                            // payment type; the same pair selects PLAZO_MAXIMO
                                            // next and the rate, installments per year and maximum
                                            // term inside TablaAmortizacion.
                                            int idTipo = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == solicitud.TIPO_PRESTAMO && c.TIPO_PAGO == solicitud.TIPO_PAGO).Select(c => c.ID).FirstOrDefault();

                                            if (!string.IsNullOrEmpty(idTipo.ToString()))
                                            {
                                                // With no config row PlazoMax takes its type's
                                                // default value, so the term test below decides the
                                                // outcome.
                                                var PlazoMax = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == solicitud.TIPO_PRESTAMO && c.TIPO_PAGO == solicitud.TIPO_PAGO).Select(c => c.PLAZO_MAXIMO).FirstOrDefault();

                                                // The requested PLAZO may equal the maximum;
                                                // anything above it ends with the term message and
                                                // no schedule is built.
                                                if (solicitud.PLAZO <= PlazoMax)
                                                {
                                                    var monto_salario = db.PERSONA.Where(x => x.ID == solicitud.SOCIO).Select(p => p.SALARIO).FirstOrDefault();

                                                    // The capacity ceiling is 40% of the stored salary:
                                                    // a salary of 20000 gives 8000.
                                                    diferencia_25_mayor = Convert.ToDouble(monto_salario) * Convert.ToDouble(0.40);

                                                    var cuota_ahorro = db.PERSONA.Where(x => x.ID == solicitud.SOCIO).Select(p => p.CUOTA_AHORRO).FirstOrDefault();

                                                    diferencia = Convert.ToDouble(cuota_ahorro);

                                                    // Deductions add the savings quota, the loan debt
                                                    // from MontoPrestamo and the contributions from
                                                    // Aportaciones; with quota 1000, debt 3000 and
                                                    // contributions 500 this is 4500, leaving a capacity
                                                    // of 3500 against the 8000 above.
                                                    diferencia_25_menor = diferencia + Convert.ToDouble(deuda) + Convert.ToDouble(aportacion);

                                                    double cal_p_ahorro = 0;

                                                    // The savings multiple follows seniority: 12 to 35
                                                    // months gives 1.5 times the savings and 36 or more
                                                    // gives twice. This branch already required 12
                                                    // months, so one of the two always applies, and only
                                                    // whether cal_p_ahorro is above zero is tested
                                                    // below, which happens exactly when ahorros is
                                                    // positive.
                                                    if (Antiguedad_Soc >= 12 && Antiguedad_Soc < 36)
                                                    {
                                                        cal_p_ahorro = Convert.ToDouble(ahorros) * 1.5;

                                                    }
                                                    else if (Antiguedad_Soc >= 36)
                                                    {
                                                        cal_p_ahorro = Convert.ToDouble(ahorros) * 2;
                                                    }

                                                    //Verificamos que Calculo de capacidad de pago si hay deuda
                                                    if (deuda > 0)
                                                    {
                                                        //Verificar el derecho de deuda
                                                        if (cal_p_ahorro > 0)
                                                        {
                                                            // TablaAmortizacion receives the member's payment
                                                            // type, the loan type, the amount, the term
                                                            // converted to int and the first payment date; for
                                                            // type 1 PLAZO is read in months.
                                                            Tabla_Amortizacion = TablaAmortizacion(solicitud.TIPO_PAGO, solicitud.SOCIO, solicitud.TIPO_PRESTAMO, solicitud.MONTO, Convert.ToInt32(solicitud.PLAZO), fecha_inicio);
                                                            //Calculamos Capacidad de pago respecto al 40% del Salario

                                                            capacidad_pago = diferencia_25_mayor - diferencia_25_menor;

                                                            //Recorremos encabezado de la tabla amortizacion
                                                            foreach (DataRow row in Tabla_Amortizacion.Rows)
                                                            {
                                                                // With 12 equal installments of 945.596,
                                                                // amortizacion ends near 11347.15 and cuotaFija at
                                                                // 945.596; only cuotaFija reaches the test below.
                                                                amortizacion += Convert.ToDecimal(row["CUOTA"]);
                                                                cuotaFija = Convert.ToDouble(row["CUOTA"]);
                                                            }
                                                            //Validar Cuota
                                                            if (capacidad_pago < cuotaFija)
                                                            {
                                                                // Reached when the capacity is below one
                                                                // installment, for example 500 against 945.596. An
                                                                // empty schedule leaves cuotaFija at 0, so then only
                                                                // a negative capacity is refused.
                                                                succes = false;
                                                                msg += "El socio excede el 40% de su salario, no tiene capacidad de pago suficiente";

                                                            }
                                                            else
                                                            {
                                                                // The new application starts in ESTADO 1 with the
                                                                // submitted fields copied; this local solped hides
                                                                // the controller field of the same name inside this
                                                                // block.
                                                                PRESTAMO_SOLICITUD solped = new PRESTAMO_SOLICITUD
                                                                {
                                                                    SOCIO = solicitud.SOCIO,
                                                                    FIADOR = solicitud.FIADOR,
                                                                    TIPO_PRESTAMO = solicitud.TIPO_PRESTAMO,
                                                                    FECHA_SOLICITUD = solicitud.FECHA_SOLICITUD,
                                                                    MONEDA = solicitud.MONEDA,
                                                                    MONTO = solicitud.MONTO,
                                                                    PLAZO = solicitud.PLAZO,
                                                                    RAZON = solicitud.RAZON,
                                                                    REFERENCIA = solicitud.REFERENCIA,
                                                                    ESTADO = 1,
                                                                    PERIODO = solicitud.PERIODO

                                                                };
                                                                // Inserted through its own context, not the shared
                                                                // db; the entity's ID is read only after
                                                                // SaveChanges, when the insert has filled it, and is
                                                                // returned as prestamoKey.
                                                                using (var context = new QuadeVanEntities())
                                                                {
                                                                    context.PRESTAMO_SOLICITUD.Add(solped);
                                                                    context.SaveChanges();
                                                                    prestamoId = solped.ID;
                                                                    succes = true;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // cal_p_ahorro is 0 when the member has no positive
                                                            // savings, so this message is given without building
                                                            // a schedule.
                                                            succes = false;
                                                            msg += "El socio segun su derecho no es apto a un préstamo";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (cal_p_ahorro > 0)
                                                        {
                                                            // With no loan debt the same steps run as above:
                                                            // capacity, schedule, last installment, then the
                                                            // test and the insert.
                                                            capacidad_pago = diferencia_25_mayor - diferencia_25_menor;
                                                            Tabla_Amortizacion = TablaAmortizacion(solicitud.TIPO_PAGO, solicitud.SOCIO, solicitud.TIPO_PRESTAMO, solicitud.MONTO, Convert.ToInt32(solicitud.PLAZO), fecha_inicio);
                                                            foreach (DataRow row in Tabla_Amortizacion.Rows)
                                                            {
                                                                amortizacion += Convert.ToDecimal(row["CUOTA"]);
                                                                cuotaFija = Convert.ToDouble(row["CUOTA"]);
                                                            }
                                                            // Same capacity rule as the debt path: one
                                                            // installment above the capacity refuses the
                                                            // application.
                                                            if (capacidad_pago < cuotaFija)
                                                            {
                                                                succes = false;
                                                                msg += "El socio excede el 40% de su salario, no tiene capacidad de pago suficiente.";
                                                            }
                                                            else
                                                            {
                                                                PRESTAMO_SOLICITUD solped = new PRESTAMO_SOLICITUD
                                                                {
                                                                    SOCIO = solicitud.SOCIO,
                                                                    FIADOR = solicitud.FIADOR,
                                                                    TIPO_PRESTAMO = solicitud.TIPO_PRESTAMO,
                                                                    FECHA_SOLICITUD = solicitud.FECHA_SOLICITUD,
                                                                    MONEDA = solicitud.MONEDA,
                                                                    MONTO = solicitud.MONTO,
                                                                    PLAZO = solicitud.PLAZO,
                                                                    RAZON = solicitud.RAZON,
                                                                    PERIODO = solicitud.PERIODO,
                                                                    REFERENCIA = solicitud.REFERENCIA,
                                                                    ESTADO = 1
                                                                };

                                                                // Same separate-context insert as the debt path,
                                                                // with prestamoKey taken from the filled ID.
                                                                using (var context = new QuadeVanEntities())
                                                                {
                                                                    context.PRESTAMO_SOLICITUD.Add(solped);
                                                                    context.SaveChanges();
                                                                    prestamoId = solped.ID;
                                                                    succes = true;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            succes = false;
                                                            msg += "El socio segun su derecho no es apto a un préstamo";
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    succes = false;
                                                    msg += "El Plazo exede el Plazo máximo del préstamo escolar.";
                                                }
                                            }
                                            else
                                            {
                                                succes = false;
                                                msg += "El tipo de prestamo no se encuentra configurado para el tipo de pago del Socio";
                                            }
                                        }
                                        else
                                        {
                                            // Reached when the pair already has 2 or more counted
                                            // applications.
                                            succes = false;
                                            msg += "El fiador ya tiene 2 prestamos vigentes con este socio, o estan en proceso favor revizar";
                                        }
                                    }
                                    else
                                    {
                                        succes = false;
                                        // Reached when the guarantor has fewer than 36 months,
                                        // measured up to the current time.
                                        msg += "El fiador no tiene la antiguedad suficiente.";
                                    }
                                }
                                else
                                {
                                    succes = false;
                                    // Reached when the member has fewer than 12 months up to
                                    // FECHA_SOLICITUD.
                                    msg += "El socio no tiene la antiguedad suficiente para realizar prestamos regulares.";
                                }

                            }
                            else if (tipo == 2)
                            {
                                // Type 2 needs 12 months of member seniority but no guarantor
                                // seniority or pair count; it is refused when the member already
                                // has a type 2 application in state 1, 2, 4 or 6.
                                if (Antiguedad_Soc >= 12)
                                {
                                    int idTipo = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == solicitud.TIPO_PRESTAMO && c.TIPO_PAGO == solicitud.TIPO_PAGO).Select(c => c.ID).FirstOrDefault();
                                    double cal_p_ahorro = 0;

                                    if (!string.IsNullOrEmpty(idTipo.ToString()))
                                    {

                                        var PlazoMax = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == solicitud.TIPO_PRESTAMO && c.TIPO_PAGO == solicitud.TIPO_PAGO).Select(c => c.PLAZO_MAXIMO).FirstOrDefault();

                                        // Any number of such applications, loaded with ToList,
                                        // blocks the request; succes then serves as the gate for
                                        // the remaining checks, and when it is false no later
                                        // message is added.
                                        var prestamo_escolar = db.PRESTAMO_SOLICITUD.Where(p => p.TIPO_PRESTAMO == 2 && p.SOCIO == solicitud.SOCIO && (p.ESTADO == 1 || p.ESTADO == 2 || p.ESTADO == 4 || p.ESTADO == 6)).ToList();
                                        if (prestamo_escolar.Count() > 0)
                                        {
                                            succes = false;
                                            msg += "\n El socio ya tiene un prestamo escolar vigente o esta uno en proceso favor revizar.";
                                        }
                                        else
                                        {
                                            succes = true;
                                        }

                                        if (succes)
                                        {
                                            // Past the gate, the term limit from the config row is
                                            // tested in the same way as for type 1.
                                            if (solicitud.PLAZO <= PlazoMax)
                                            {

                                                var monto_salario = db.PERSONA.Where(x => x.ID == solicitud.SOCIO).Select(p => p.SALARIO).FirstOrDefault();

                                                // The ceiling and deductions are computed exactly as
                                                // for type 1: 40% of salary against quota plus debt
                                                // plus contributions.
                                                diferencia_25_mayor = Convert.ToDouble(monto_salario) * Convert.ToDouble(0.40);

                                                var cuota_ahorro = db.PERSONA.Where(x => x.ID == solicitud.SOCIO).Select(p => p.CUOTA_AHORRO).FirstOrDefault();
                                                diferencia = Convert.ToDouble(cuota_ahorro);
                                                diferencia_25_menor = diferencia + Convert.ToDouble(deuda) + Convert.ToDouble(aportacion);


                                                // Same 1.5 and 2 multiples as type 1; as there, only
                                                // a positive result matters.
                                                if (Antiguedad_Soc >= 12 && Antiguedad_Soc < 36)
                                                {
                                                    cal_p_ahorro = Convert.ToDouble(ahorros) * 1.5;

                                                }
                                                else if (Antiguedad_Soc >= 36)
                                                {
                                                    cal_p_ahorro = Convert.ToDouble(ahorros) * 2;
                                                }

                                                // From here type 2 repeats type 1's capacity test
                                                // and insert; several of its messages begin with
                                                // "\n", which the client receives inside m.
                                                if (deuda > 0)
                                                {
                                                    if (cal_p_ahorro > 0)
                                                    {
                                                        capacidad_pago = diferencia_25_mayor - diferencia_25_menor;
                                                        // The schedule uses the config row for type 2 and
                                                        // the member's payment type, so its rate and
                                                        // installment count can differ from type 1 for the
                                                        // same amount.
                                                        Tabla_Amortizacion = TablaAmortizacion(solicitud.TIPO_PAGO, solicitud.SOCIO, solicitud.TIPO_PRESTAMO, solicitud.MONTO, Convert.ToInt32(solicitud.PLAZO), fecha_inicio);
                                                        //Recorremos encabezado de la tabla amortizacion
                                                        foreach (DataRow row in Tabla_Amortizacion.Rows)
                                                        {
                                                            amortizacion += Convert.ToDecimal(row["CUOTA"]);
                                                            cuotaFija = Convert.ToDouble(row["CUOTA"]);
                                                        }
                                                        // Refused when one installment exceeds the capacity;
                                                        // an empty schedule passes whenever the capacity is
                                                        // not negative.
                                                        if (capacidad_pago < cuotaFija)
                                                        {
                                                            succes = false;
                                                            msg += "\n El socio excede el 40% de su salario, no tiene capacidad de pago suficiente";
                                                        }
                                                        else
                                                        {
                                                            PRESTAMO_SOLICITUD solped = new PRESTAMO_SOLICITUD
                                                            {
                                                                SOCIO = solicitud.SOCIO,
                                                                FIADOR = solicitud.FIADOR,
                                                                TIPO_PRESTAMO = solicitud.TIPO_PRESTAMO,
                                                                FECHA_SOLICITUD = solicitud.FECHA_SOLICITUD,
                                                                MONEDA = solicitud.MONEDA,
                                                                MONTO = solicitud.MONTO,
                                                                PLAZO = solicitud.PLAZO,
                                                                RAZON = solicitud.RAZON,
                                                                PERIODO = solicitud.PERIODO,
                                                                REFERENCIA = solicitud.REFERENCIA,
                                                                ESTADO = 1
                                                            };

                                                            // Inserted with ESTADO 1 through a separate context;
                                                            // the form's FIADOR is stored even though type 2 did
                                                            // not test the guarantor.
                                                            using (var context = new QuadeVanEntities())
                                                            {
                                                                context.PRESTAMO_SOLICITUD.Add(solped);
                                                                context.SaveChanges();
                                                                prestamoId = solped.ID;
                                                                succes = true;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        succes = false;
                                                        msg += "\n El socio segun su derecho no es apto a un préstamo";
                                                    }
                                                }
                                                else
                                                {
                                                    if (cal_p_ahorro > 0)
                                                    {
                                                        capacidad_pago = diferencia_25_mayor - diferencia_25_menor;

                                                        // Same schedule call for a member without loan debt.
                                                        Tabla_Amortizacion = TablaAmortizacion(solicitud.TIPO_PAGO, solicitud.SOCIO, solicitud.TIPO_PRESTAMO, solicitud.MONTO, Convert.ToInt32(solicitud.PLAZO), fecha_inicio);
                                                        //Recorremos encabezado de la tabla amortizacion
                                                        foreach (DataRow row in Tabla_Amortizacion.Rows)
                                                        {
                                                            amortizacion += Convert.ToDecimal(row["CUOTA"]);
                                                            cuotaFija = Convert.ToDouble(row["CUOTA"]);
                                                        }
                                                        if (capacidad_pago < cuotaFija)
                                                        {
                                                            succes = false;
                                                            msg += "El socio excede el 40% de su salario, no tiene capacidad de pago suficiente.";
                                                        }
                                                        else
                                                        {
                                                            PRESTAMO_SOLICITUD solped = new PRESTAMO_SOLICITUD
                                                            {
                                                                SOCIO = solicitud.SOCIO,
                                                                FIADOR = solicitud.FIADOR,
                                                                TIPO_PRESTAMO = solicitud.TIPO_PRESTAMO,
                                                                FECHA_SOLICITUD = solicitud.FECHA_SOLICITUD,
                                                                MONEDA = solicitud.MONEDA,
                                                                MONTO = solicitud.MONTO,
                                                                PLAZO = solicitud.PLAZO,
                                                                RAZON = solicitud.RAZON,
                                                                PERIODO = solicitud.PERIODO,
                                                                REFERENCIA = solicitud.REFERENCIA,
                                                                ESTADO = 1
                                                            };

                                                            using (var context = new QuadeVanEntities())
                                                            {
                                                                context.PRESTAMO_SOLICITUD.Add(solped);
                                                                context.SaveChanges();
                                                                prestamoId = solped.ID;
                                                                succes = true;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        succes = false;
                                                        msg += "El socio segun su derecho no es apto a un préstamo";
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                succes = false;
                                                // Reached when PLAZO is above the config row's
                                                // maximum for type 2.
                                                msg += "El Plazo exede el Plazo máximo del préstamo escolar.";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        succes = false;
                                        msg += "El tipo de prestamo no se encuentra configurado para el tipo de pago del Socio.";
                                    }
                                }
                                else
                                {
                                    // Type 2 shares the 12-month seniority rule and its message
                                    // with type 1.
                                    succes = false;
                                    msg += "El socio no tiene la antiguedad suficiente para realizar prestamos regulares.";
                                }
                            }
                            else if (tipo == 3)
                            {

                              // Type 3 accepts members from 2 months of seniority, so it is the
                              // only branch open to members under 12 months.
                              if(Antiguedad_Soc >= 2)
                                {

                                    // The config row is looked up as for the other types; the same
                                    // pair also drives TablaAmortizacion.
                                    int idTipo = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == solicitud.TIPO_PRESTAMO && c.TIPO_PAGO == solicitud.TIPO_PAGO).Select(c => c.ID).FirstOrDefault();
                                    double cal_p_ahorro = 0;

                                    if (!string.IsNullOrEmpty(idTipo.ToString()))
                                    {

                                        var PlazoMax = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == solicitud.TIPO_PRESTAMO && c.TIPO_PAGO == solicitud.TIPO_PAGO).Select(c => c.PLAZO_MAXIMO).FirstOrDefault();

                                        if (solicitud.PLAZO <= PlazoMax)
                                        {

                                            var monto_salario = db.PERSONA.Where(x => x.ID == solicitud.SOCIO).Select(p => p.SALARIO).FirstOrDefault();

                                            diferencia_25_mayor = Convert.ToDouble(monto_salario) * Convert.ToDouble(0.40);

                                            var cuota_ahorro = db.PERSONA.Where(x => x.ID == solicitud.SOCIO).Select(p => p.CUOTA_AHORRO).FirstOrDefault();

                                            diferencia = Convert.ToDouble(cuota_ahorro);

                                            diferencia_25_menor = diferencia + Convert.ToDouble(deuda) + Convert.ToDouble(aportacion);

                                            // Multiples by seniority: 2 to 11 months gives 1x, 12
                                            // to 35 gives 1.5x and 36 or more gives 2x; savings of
                                            // 4000 at 20 months give 6000. Only whether the result
                                            // is above zero is tested below.
                                            if (Antiguedad_Soc >= 2 && Antiguedad_Soc < 12)
                                            {
                                                cal_p_ahorro = Convert.ToDouble(ahorros) * 1;

                                            }
                                                 else if (Antiguedad_Soc >= 12 && Antiguedad_Soc < 36)
                                            {
                                                    
                                                 cal_p_ahorro = Convert.ToDouble(ahorros) * 1.5;

                                             }
                                            else if (Antiguedad_Soc >= 36)
                                            {
                                                cal_p_ahorro = Convert.ToDouble(ahorros) * 2;
                                            }

                                            // The debt and no-debt paths below run the same
                                            // capacity rule; they differ only in what happens
                                            // after the schedule is read.
                                            if (deuda > 0)
                                            {
                                                if (cal_p_ahorro > 0)
                                                {
                                                    capacidad_pago = diferencia_25_mayor - diferencia_25_menor;
                                                    // For type 3, TablaAmortizacion treats PLAZO as the
                                                    // installment count itself and applies no cap from
                                                    // PLAZO_MAXIMO; the limit is the term test above.
                                                    Tabla_Amortizacion = TablaAmortizacion(solicitud.TIPO_PAGO, solicitud.SOCIO, solicitud.TIPO_PRESTAMO, solicitud.MONTO, Convert.ToInt32(solicitud.PLAZO), fecha_inicio);
                                                    //Recorremos encabezado de la tabla amortizacion
                                                    foreach (DataRow row in Tabla_Amortizacion.Rows)
                                                    {
                                                        amortizacion += Convert.ToDecimal(row["CUOTA"]);
                                                        cuotaFija = Convert.ToDouble(row["CUOTA"]);
                                                    }

                                                    // Refused when the capacity is below one
                                                    // installment, as in the other branches.
                                                    if (capacidad_pago < cuotaFija)
                                                    {
                                                        succes = false;
                                                        msg += "El socio excede el 40% de su salario, no tiene capacidad de pago suficiente.";
                                                    }
                                                    else
                                                    {
                                                        PRESTAMO_SOLICITUD solped = new PRESTAMO_SOLICITUD
                                                        {
                                                            SOCIO = solicitud.SOCIO,
                                                            FIADOR = solicitud.FIADOR,
                                                            TIPO_PRESTAMO = solicitud.TIPO_PRESTAMO,
                                                            FECHA_SOLICITUD = solicitud.FECHA_SOLICITUD,
                                                            MONEDA = solicitud.MONEDA,
                                                            MONTO = solicitud.MONTO,
                                                            PLAZO = solicitud.PLAZO,
                                                            RAZON = solicitud.RAZON,
                                                            PERIODO = solicitud.PERIODO,
                                                            REFERENCIA = solicitud.REFERENCIA,
                                                            ESTADO = 1
                                                        };

                                                        using (var context = new QuadeVanEntities())
                                                        {
                                                            context.PRESTAMO_SOLICITUD.Add(solped);
                                                            context.SaveChanges();
                                                            prestamoId = solped.ID;
                                                            succes = true;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    succes = false;
                                                    msg += "El socio segun su derecho no es apto a un préstamo";
                                                }
                                            }
                                            else
                                            {
                                                if (cal_p_ahorro > 0)
                                                {
                                                    capacidad_pago = diferencia_25_mayor - diferencia_25_menor;
                                                    // Same schedule for a type 3 member without loan
                                                    // debt.
                                                    Tabla_Amortizacion = TablaAmortizacion(solicitud.TIPO_PAGO, solicitud.SOCIO, solicitud.TIPO_PRESTAMO, solicitud.MONTO, Convert.ToInt32(solicitud.PLAZO), fecha_inicio);
                                                    //Recorremos encabezado de la tabla amortizacion
                                                    foreach (DataRow row in Tabla_Amortizacion.Rows)
                                                    {
                                                        amortizacion += Convert.ToDecimal(row["CUOTA"]);
                                                        cuotaFija = Convert.ToDouble(row["CUOTA"]);
                                                    }

                                                    diferencia_25_menor += Convert.ToDouble(amortizacion);
                                                    
                                                    // As in the other branches, the installment is
                                                    // compared with the capacity left after deductions.
                                                    if (capacidad_pago < cuotaFija)
                                                    {
                                                        succes = false;
                                                        msg += "El socio excede el 40% de su salario, no tiene capacidad de pago suficiente.";
                                                    }
                                                    else
                                                    {
                                                        // This insert also stamps FECHA_CREACION with the
                                                        // current time and USUARIO_CREACION with a fixed
                                                        // string; the other inserts in this action leave
                                                        // both unset.
                                                        PRESTAMO_SOLICITUD solped = new PRESTAMO_SOLICITUD
                                                        {
                                                            SOCIO = solicitud.SOCIO,
                                                            FIADOR = solicitud.FIADOR,
                                                            TIPO_PRESTAMO = solicitud.TIPO_PRESTAMO,
                                                            FECHA_SOLICITUD = solicitud.FECHA_SOLICITUD,
                                                            MONEDA = solicitud.MONEDA,
                                                            MONTO = solicitud.MONTO,
                                                            PLAZO = solicitud.PLAZO,
                                                            RAZON = solicitud.RAZON,
                                                            PERIODO = solicitud.PERIODO,
                                                            REFERENCIA = solicitud.REFERENCIA,
                                                            ESTADO = 1,
                                                            FECHA_CREACION = DateTime.Now,
                                                            USUARIO_CREACION = "sa"

                                                        };

                                                        using (var context = new QuadeVanEntities())
                                                        {
                                                            context.PRESTAMO_SOLICITUD.Add(solped);
                                                            context.SaveChanges();
                                                            prestamoId = solped.ID;
                                                            succes = true;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    succes = false;
                                                    msg += "El socio segun su derecho no es apto a un préstamo";
                                                }
                                            }
                                        }
                                        else
                                        {
                                            succes = false;
                                            // Reached when PLAZO is above PLAZO_MAXIMO for type 3;
                                            // the text is the same as in the other branches.
                                            msg += "El Plazo exede el Plazo máximo del préstamo escolar.";
                                        }
                                    }
                                    else
                                    {
                                        succes = false;
                                        msg += "El tipo de prestamo no se encuentra configurado para el tipo de pago del Socio.";
                                    }

                                }else
                                {
                                    succes = false;
                                    // Reached below 2 months of seniority, the lowest threshold of
                                    // any type.
                                    msg += "El socio no tiene la antiguedad suficiente para este prestamo";
                                }
                            }
                        }
                        else
                        {
                            // Adds a ModelState error as well, but the reply is still the JSON
                            // below, so only m carries the text to the client.
                            ModelState.AddModelError("Valid_socio", "El socio y el Fiador no pueden ser los mismo");
                            succes = false;
                            msg += "El socio y el Fiador no pueden ser los mismo";
                        }
                    }
                    else
                    {
                        // The same "El fiador es requerido" message is given by both outer
                        // presence checks.
                        succes = false;
                        msg += "El fiador es requerido";
                    }
                }
                else
                {
                    succes = false;
                    msg += "El fiador es requerido";
                }


            }
            else
            {
                succes = false;
                msg += "Debe llenar todo lo requerido";
            }
            // r is true only when an insert ran. m can still contain text then, for example the
            // exchange-rate notice, because msg is only ever appended to.
            return new JsonResult
            {
                Data = new
                {
                    r = succes,
                    m = msg,
                    prestamoKey = prestamoId
                }
            };
        }


        /// <summary>
        /// Builds a fixed-installment schedule as a DataTable and saves nothing. Columns are
        /// PRESTAMO, FECHA, SALDO_PRINCIPAL, CUOTA, CANT_CUOTA, INTERES, AMORTIZACION,
        /// FECHA_CREACION, USUARIO_CREACION, PAGADA and APLICA_INTERES in that order. The simulator
        /// reads them by position, so new columns belong at the end. The rate, installments per
        /// year and maximum term come from the PRESTAMO_CONFIG row for the loan type and payment
        /// type. Every row carries the same CUOTA.
        /// </summary>
        public System.Data.DataTable TablaAmortizacion(int Tipo_Pago, int Socio, int Tipo_Prestamo, decimal Monto, int Plazo, DateTime fechas)
        {
            double tasa = 0.00;
            double power = 1;
            System.Data.DataTable tempData = new System.Data.DataTable();
            System.Data.DataColumn AMPRESTAMO = tempData.Columns.Add("PRESTAMO", typeof(int));
            System.Data.DataColumn AMFECHA = tempData.Columns.Add("FECHA", typeof(DateTime));
            System.Data.DataColumn AMSALDO_PRINCIPAL = tempData.Columns.Add("SALDO_PRINCIPAL", typeof(decimal));
            System.Data.DataColumn AMCUOTA = tempData.Columns.Add("CUOTA", typeof(decimal));
            System.Data.DataColumn AMCANT_CUOTA = tempData.Columns.Add("CANT_CUOTA", typeof(int));
            System.Data.DataColumn AMINTERES = tempData.Columns.Add("INTERES", typeof(decimal));
            System.Data.DataColumn AMAMORTIZACION = tempData.Columns.Add("AMORTIZACION", typeof(decimal));
            System.Data.DataColumn AMFECHA_CREACION = tempData.Columns.Add("FECHA_CREACION", typeof(DateTime));
            System.Data.DataColumn AMUSUARIO_CREACION = tempData.Columns.Add("USUARIO_CREACION", typeof(string));
            System.Data.DataColumn AMPAGADA = tempData.Columns.Add("PAGADA", typeof(string));
            System.Data.DataColumn AMAPLICA_INTERES = tempData.Columns.Add("APLICA_INTERES", typeof(bool));

            // prox_fecha starts at the default DateTime, whose year is 1; the loop uses that year
            // as a marker that no later date has been set yet.
            DateTime startD, prox_fecha = new DateTime();
            DateTime fecha_fin_prestamo = new DateTime();
            DateTime fecha_pago_prestamo = new DateTime();

            //Obtenemos el interes por el tipo de pago del socio
            decimal TASA_INTERES = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == Tipo_Prestamo && c.TIPO_PAGO == Tipo_Pago).Select(c => c.INTERES).FirstOrDefault();
            double Monto_Apr = 0;
            double N_Cuota = 0;
            double I_pagar = 0;
            double Amortizacion = 0;
            double Cuota_Fija = 0;

            // fracion_meses is the term in years for types other than 3 and the term itself for
            // type 3; cant_plazo is the loop count and N_Cuota its negative for the power below.
            double fracion_meses = 0;
            double total_meses_max = 0;
            int cant_plazo;
            int cuent_pp_cuota = 0;

            //obtenemos el plazo del periodo dependiendo del tipo de pago
            var Plazo_apertura = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == Tipo_Prestamo && c.TIPO_PAGO == Tipo_Pago).Select(c => c.PLAZO_MINIMO).FirstOrDefault();
            // PLAZO_MAXIMO caps the installment count for types other than 3, and CUOTA_X_YEAR
            // converts years into installments.
            var Plazo_apertura_max = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == Tipo_Prestamo && c.TIPO_PAGO == Tipo_Pago).Select(c => c.PLAZO_MAXIMO).FirstOrDefault();
            var Cuota_anio = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == Tipo_Prestamo && c.TIPO_PAGO == Tipo_Pago).Select(c => c.CUOTA_X_YEAR).FirstOrDefault();

            // Type 3 takes PLAZO as the installment count: PLAZO 6 gives 6 rounds of the loop and
            // N_Cuota −6, with no cap.
            if (Tipo_Prestamo == 3)
            {
                fracion_meses = Convert.ToDouble(Plazo);
                // N_Cuota is the negative installment count, used as the exponent in (1 + tasa)^-n
                // below.
                N_Cuota = -Math.Round(Convert.ToDouble(fracion_meses), MidpointRounding.AwayFromZero);
                cant_plazo = Convert.ToInt32(Math.Round(Convert.ToDouble(fracion_meses), MidpointRounding.AwayFromZero));
            }
            else
            {
                // Other types read PLAZO in months: PLAZO 18 with CUOTA_X_YEAR 24 gives 1.5 years
                // and 36 installments; a fraction is rounded away from zero, so 7 months at 26 a
                // year gives 15.1667 and then 15.
                fracion_meses = Convert.ToDouble(Plazo) / 12;
                N_Cuota = -Math.Round(Convert.ToDouble(Cuota_anio) * Convert.ToDouble(fracion_meses), MidpointRounding.AwayFromZero);
                cant_plazo = Convert.ToInt32(Math.Round(Convert.ToDouble(Cuota_anio) * Convert.ToDouble(fracion_meses), MidpointRounding.AwayFromZero));

                // The cap is PLAZO_MAXIMO converted the same way: a maximum of 12 at 24 a year
                // allows 24 installments, so a request for 36 is cut to 24 and N_Cuota follows it.
                total_meses_max = Convert.ToDouble(Plazo_apertura_max) / 12;

                double max_cuotas = Convert.ToDouble(total_meses_max) * Convert.ToDouble(Cuota_anio);

                max_cuotas = Math.Round(Convert.ToDouble(max_cuotas), MidpointRounding.AwayFromZero);

                if (cant_plazo > max_cuotas)
                {
                    cant_plazo = (int)max_cuotas;
                    N_Cuota = -max_cuotas;
                }
            }

            // The rate is used unchanged for every installment period, so an INTERES of 2 means
            // 0.02 per installment, whatever the installment frequency.
            tasa = Convert.ToDouble(TASA_INTERES) / 100;
            // Monto_Apr is the running balance; it starts at the full amount and drops by each
            // principal part.
            Monto_Apr = Convert.ToDouble(Monto);

            // This is the annuity discount factor (1 + tasa)^-n. power = 1 − (1 + tasa)^-n is the
            // denominator of the fixed-payment formula.
            double D_tasa = Math.Pow((1 + tasa), N_Cuota);

            power = 1 - D_tasa;

            // Worked case: Monto 10000, tasa 0.02, 12 installments. power = 1 − 1.02^−12 ≈ 0.2115,
            // so each CUOTA is 200 / 0.2115 ≈ 945.5960; the first row has INTERES 200,
            // AMORTIZACION 745.596 and SALDO_PRINCIPAL 9254.404.
            for (int i = 1; i <= cant_plazo; i++)
            {
                //$B$12*$F$8
                I_pagar = Convert.ToDouble(Monto_Apr) * Convert.ToDouble(tasa);

                // Interes_Monto always uses the original Monto, not the running balance, which
                // keeps Cuota_Fija the same on every row; I_pagar above uses the running balance
                // for the interest part.
                var Interes_Monto = Convert.ToDouble(Monto) * Convert.ToDouble(tasa);

               // The installment is rounded to 4 decimals before the principal part is derived
               // from it, so the principal parts absorb that rounding.
               Cuota_Fija =  Math.Round(Interes_Monto / power, 4);

                // The principal part grows as the interest on the shrinking balance falls: in the
                // worked case the second row has INTERES 185.088 and AMORTIZACION 760.508.
                Amortizacion = Cuota_Fija - I_pagar;

                // After the last installment the balance is about 0; the small remainder comes
                // from the 4-decimal installment.
                Monto_Apr = Monto_Apr - Amortizacion;
                //$P$1 +1
                cuent_pp_cuota++;


                //D5+$C$12
                startD = fechas;

                // Rows are added only while the principal part is positive. With a rate of 0, the
                // division is 0/0, Amortizacion is NaN, this test is false and the table has no rows.
                if (Amortizacion > 0)
                {
                    // DIAS for the payment type is read from the database again for every row that
                    // is added.
                    var Cant_dias = db.TIPO_PAGO.Where(d => d.ID == Tipo_Pago).Select(d => d.DIAS).FirstOrDefault();

                    // The first row is dated with fechas itself; later rows step DIAS at a time
                    // from it.
                    if (i == 1)
                    {
                        DataRow row = tempData.NewRow();
                        row["PRESTAMO"] = 0;
                        row["FECHA"] = fechas;
                        row["SALDO_PRINCIPAL"] = Convert.ToDecimal(Monto_Apr);
                        row["CUOTA"] = Convert.ToDecimal(Cuota_Fija);
                        row["CANT_CUOTA"] = cuent_pp_cuota;
                        row["INTERES"] = Convert.ToDecimal(I_pagar);
                        row["AMORTIZACION"] = Convert.ToDecimal(Amortizacion);
                        row["FECHA_CREACION"] = DateTime.Now;
                        // USUARIO_CREACION comes from the signed-in user, so this method needs the
                        // request's User to be set.
                        row["USUARIO_CREACION"] = User.Identity.GetUserName();
                        row["PAGADA"] = "N";
                        row["APLICA_INTERES"] = "true";
                        tempData.Rows.Add(row);
                    }
                    else
                    {
                        // The second row is fechas plus DIAS and each later row adds DIAS again;
                        // with DIAS 15 rows fall 0, 15, 30 and so on days after fechas.
                        if (prox_fecha.Year != 1)
                        {
                            prox_fecha = prox_fecha.AddDays(Convert.ToDouble(Cant_dias));
                        }
                        else
                        {
                            prox_fecha = startD.AddDays(Convert.ToDouble(Cant_dias));
                        }

                        DataRow row = tempData.NewRow();
                        row["PRESTAMO"] = 0;
                        row["FECHA"] = prox_fecha;
                        row["SALDO_PRINCIPAL"] = Convert.ToDecimal(Monto_Apr);
                        row["CUOTA"] = Convert.ToDecimal(Cuota_Fija);
                        row["CANT_CUOTA"] = cuent_pp_cuota;
                        row["INTERES"] = Convert.ToDecimal(I_pagar);
                        row["AMORTIZACION"] = Convert.ToDecimal(Amortizacion);
                        row["FECHA_CREACION"] = DateTime.Now;
                        row["USUARIO_CREACION"] = User.Identity.GetUserName();
                        row["PAGADA"] = "N";
                        row["APLICA_INTERES"] = "true";
                        tempData.Rows.Add(row);

                        if (i == cant_plazo)
                        {

                            fecha_fin_prestamo = prox_fecha;

                        }
                    }
                }
            }
            return tempData;
        }




        /// <summary>
        /// Copies a stored application into SolicitudViewModel for display; PERSONA1 supplies the
        /// member fields and PERSONA the guarantor, read through navigation properties on the
        /// shared context.
        /// </summary>
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            SolicitudViewModel modelo = new SolicitudViewModel();
            var SolicitudPrestamo = db.PRESTAMO_SOLICITUD.Find(id);

            if (SolicitudPrestamo == null)
            {
                return HttpNotFound();
            }
            // The loan-type description is loaded separately by Find, while currency and reference
            // descriptions come through navigation properties.
            var TipoPrestamo = db.TIPO_PRESTAMO.Find(SolicitudPrestamo.TIPO_PRESTAMO);

            modelo.ID_PRESTAMO = SolicitudPrestamo.ID;
            modelo.SOCIO = SolicitudPrestamo.SOCIO;
            modelo.NO_EMPLEADO = SolicitudPrestamo.PERSONA1.NO_EMPLEADO;
            modelo.CEDULA_SOCIO = SolicitudPrestamo.PERSONA1.CEDULA;
            modelo.NOMBRE_SOCIO = SolicitudPrestamo.PERSONA1.NOMBRES;
            modelo.CEDULA_FIADOR = SolicitudPrestamo.PERSONA.CEDULA;
            modelo.NOMBRE_FIADOR = SolicitudPrestamo.PERSONA.NOMBRES;
            modelo.RAZON = SolicitudPrestamo.RAZON;
            modelo.MONEDA = SolicitudPrestamo.MONEDA;
            modelo.FECHA_SOLICITUD = SolicitudPrestamo.FECHA_SOLICITUD;
            modelo.TIPO_PRESTAMO = SolicitudPrestamo.TIPO_PRESTAMO;
            modelo.TIPOPRESTAMO_DESC = TipoPrestamo.DESCRIPCION;
            modelo.MONEDA_DESC = SolicitudPrestamo.TIPO_MONEDA.DESCRIPCION;
            modelo.REFERENCIA = SolicitudPrestamo.REFERENCIA;
            modelo.REFERENCIA_DESC = SolicitudPrestamo.REFERENCIA_PRESTAMO.DESCRIPCION;
            modelo.PLAZO = SolicitudPrestamo.PLAZO;
            modelo.MONTO = SolicitudPrestamo.MONTO;
            modelo.ESTADO = SolicitudPrestamo.ESTADO;

            return View(modelo);
        }

        /// <summary>
        /// Changes only the state and modification stamps of one application; ID and
        /// ESTADO_PRESTAMO must arrive under those names for binding. Everything runs on a fresh
        /// context with one SaveChanges, so the APROBACION row and the state change are stored
        /// together or not at all.
        /// </summary>
        [HttpPost]
        public ActionResult Edit(int ID, int ESTADO_PRESTAMO)
        {
            bool succ = false;
            string msg = "";


            using (QuadeVanEntities context = new QuadeVanEntities())
            {
                try
                {
                    // An unknown ID makes Find return null and the next assignment throw; the
                    // catch then answers r false with the generic message.
                    var solicitud = context.PRESTAMO_SOLICITUD.Find(ID);

                    solicitud.ESTADO = ESTADO_PRESTAMO;
                    solicitud.USUARIO_MODIFICACION = User.Identity.GetUserName();
                    solicitud.FECHA_MODIFICACION = DateTime.Now;

                    // State 2 also opens an approval record that is active, has zero votes,
                    // approvals and rejections, and FUENTE "C".
                    if(ESTADO_PRESTAMO == 2)
                    {
                        APROBACION aprobador = new APROBACION();
                        aprobador.ID_PRESTAMO_SOLICITUD = ID;
                        aprobador.FECHA_REVISION = DateTime.Now;
                        aprobador.USUARIO_CREACION = User.Identity.GetUserName();
                        aprobador.FECHA_CREACION = DateTime.Now;
                        aprobador.ACTIVO = true;
                        aprobador.CANTIDAD_VOTO = 0;
                        aprobador.CANTIDAD_APROBADO = 0;
                        aprobador.CANTIDAD_RECHAZADO = 0;
                        aprobador.FUENTE = "C";
                        context.APROBACION.Add(aprobador);
                       
                    }

                    context.SaveChanges();

                    succ = true;

                }
                catch (Exception)
                {
                    // The exception detail is dropped; only this fixed text reaches the client.
                    msg = "Error al editar solicitud";
                }

            }


            return new JsonResult
            {
                Data = new
                {
                    r = succ,
                    m = msg
                }
            };
        }

        //Metodo para obtener periodos segun el tipo de pago
        public JsonResult GetPeriodos(int tipo_pago)
        {


            // Returns only periods in state "A" for the payment type, labelled NUMERO/YEAR with
            // the ID as value, the label being built in the query. The list is wrapped in a
            // SelectList whose items serialise with Text and Value. Without AllowGet, MVC refuses
            // to serve this JSON to a GET request.
            var list = new List<getDetailsPeriodo>();

            list = db.PERIODO.Where(p => p.TIPO_PAGO == tipo_pago && p.ESTADO == "A").Select(p => new getDetailsPeriodo
            {
                Text = p.NUMERO + "/" + p.YEAR,
                Value = p.ID
            }).ToList();

            return Json(new SelectList(list, "Value", "Text"));
        }

        /// <summary>
        /// A member's active loans come from the stored procedure spPrestamosActivos, and the
        /// projection runs in memory on its results. FECHA_FIN becomes day/month/year text without
        /// zero padding, so day 5 of month 3 reads 5/3/ followed by the year.
        /// </summary>
        [HttpPost]
        public JsonResult GetPrestamos(int socio)
        {

            var list = db.spPrestamosActivos(socio).Select(p => new
            {
                PRESTAMO = p.PRESTAMO,
                TIPO_PRESTAMO = p.TIPO_PRESTAMO,
                TOTAL = p.TOTAL,
                SALDO_PENDIENTE = p.SALDO_PENDIENTE,
                CUOTA = p.CUOTA,
                PLAZO = p.PLAZO,
                CUOTAS_PAGADAS = p.CUOTAS_PAGADAS,
                CUOTAS_PENDIENTES = p.CUOTAS_PENDIENTES,
                PPFIN = p.PPFIN,
                FECHA_FIN = p.FECHA_FIN.Day + "/" + p.FECHA_FIN.Month + "/" + p.FECHA_FIN.Year
            }).ToList();

            return new JsonResult
            {
                Data = new
                {
                    PrestamosXSocio = list
                }
            };

        }


        /// <summary>
        /// Gives the simulator page its loan-type dropdown as a SelectList of ID and DESCRIPCION.
        /// </summary>
        public ActionResult Disponibilidad_Credito()
        {
            ViewBag.TipoPrestamo = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION");
            return View();
        }

        //metodo para simulador de la capacidad de pago de los socios
        [HttpPost]
        public JsonResult Disponibilidad_Credito(Consulta_CreditoViewModels model)
        {
            // Simulates a loan without creating an application: it checks the Derecho tier, loan
            // type, seniority and term, builds the schedule, works out totals and dates, and when
            // the schedule has rows saves it as a PRESTAMO_TEMP whose ID is returned as tempKey.
            // Salary and balances come from the posted model as text, not from the database.
            bool succe = false;
            double Faltante_Capacidad = 0;
            double Capacidad_Credito = 0;
            double cap_ahorro = 0;
            double Deuda_Tot_Cliente = 0;
            double Monto_Prestamo = 0;
            int Cuotas = 0;
            double Monto_Cuota = 0;
            double Interes_Total = 0;
            double Monto_Cuota_Aux = 0;
            double Mont_Cuota = 0;
            double Cuota_Pago = 0;
            double Cap_Pago_aux = 0;
            string message = "";
            string Fec_Inicial = "";
            string Fec_Final = "";
            int idPrestamoTemp = 0;
            DateTime Fec_Pago_Cuota = new DateTime();
            DateTime Fec_Ultima_Cuota = new DateTime();
            System.Data.DataTable tempData = new System.Data.DataTable();

            // A missing Derecho or DescPeriodo returns the fill-in-all-fields message with nothing
            // computed or saved.
            if (!string.IsNullOrEmpty(model.Socio.ToString()) && !string.IsNullOrEmpty(model.Derecho))
            {
                if (!string.IsNullOrEmpty(model.TipoPrestamo.ToString()) && !string.IsNullOrEmpty(model.DescPeriodo))
                {
                    // A Socio with no PERSONA row gives null here, and reading its TIPO_PAGO when
                    // the periods below are loaded throws.
                    var dato_socio = db.PERSONA.Where(p => p.ID == model.Socio).FirstOrDefault();
                    //Obtenemos Periodo
                    var periodo_actual = db.PERIODO.Where(p => p.TIPO_PAGO == dato_socio.TIPO_PAGO);

                    var list_periodo = periodo_actual.Select(p => new
                    {
                        Periodo = p.NUMERO + "/" + p.YEAR,
                        ID = p.ID
                    }).ToList();

                    // DescPeriodo must equal NUMERO + "/" + YEAR exactly as built above; with no
                    // match PeriodoInicio is 0, fecha_periodo takes the default DateTime and the
                    // schedule starts DIAS days after it.
                    var PeriodoInicio = list_periodo.Where(p => p.Periodo == model.DescPeriodo).Select(p => p.ID).FirstOrDefault();

                    //Calculamos la antiguedad del socio en meses
                    var antiguedad = db.PERSONA.Where(x => x.ID == model.Socio).Select(s => new
                    {
                        Antiguedad = DbFunctions.DiffMonths(s.FECHA_INGRESO, DateTime.Now)
                    }).FirstOrDefault();
                    // Seniority here is counted up to the current time, not to an application
                    // date.
                    int Antiguedad_Soc = int.Parse(antiguedad.Antiguedad.ToString());

                    //Calculamos el tipo de cambio por el periodo 
                    var fecha_periodo = db.PERIODO.Where(f => f.ID == PeriodoInicio && f.TIPO_PAGO == dato_socio.TIPO_PAGO).Select(f => f.FECHA_HASTA).FirstOrDefault();
                    decimal tCambio = SolicitudLogic.GetTipoCambio(fecha_periodo);

                    var cantidad_dias = db.TIPO_PAGO.Where(t => t.ID == dato_socio.TIPO_PAGO).Select(t => t.DIAS).FirstOrDefault();

                    //Fecha de pago segun el tipo de pago del socio
                    var dia_pago = fecha_periodo.AddDays(Convert.ToDouble(cantidad_dias));

                    // Derecho must be one of the texts GetDatoSocio returns, "1x1", "1.5x1" or
                    // "2x1"; any other text skips every branch and ends with an empty schedule, r
                    // false and empty m.
                    if (model.Derecho == "1x1")
                    {
                        // Under 1x1 only type 3 is accepted, for 2 to 11 months of seniority and a
                        // term of at most 10.
                        if (model.TipoPrestamo == 3)
                        {
                            if (Antiguedad_Soc >= 2 && Antiguedad_Soc < 12)
                            {

                                if (model.Plazo <= 10)
                                {

                                    // double.Parse reads the posted text with the server's current
                                    // culture and throws on text it cannot parse or on null.
                                    double CalcPorcenSalario = double.Parse(model.Salario) * Convert.ToDouble(0.40);
                                    //Calculamos el % en Cuota Ahorro + Deuda + Aportacion
                                    double cal_Deuda = double.Parse(model.Cuota_Ahorro) + double.Parse(model.Saldo_Deuda) + double.Parse(model.Saldo_Aportacion);
                                    Deuda_Tot_Cliente = cal_Deuda;
                                    //Calculamos el % Total del ahorro
                                    double cal_p_ahorro = double.Parse(model.Saldo_Ahorro) * 1;

                                    // The capacity is 40% of salary minus savings quota, debt
                                    // balance and contribution balance: salary 20000 with 1000,
                                    // 3000 and 500 gives 3500.
                                    Capacidad_Credito = CalcPorcenSalario - cal_Deuda;
                                    cap_ahorro = cal_p_ahorro;
                                    //Llenamos la variable tempData con la tabla de amortizacion
                                    tempData = TablaAmortizacion(dato_socio.TIPO_PAGO, model.Socio, model.TipoPrestamo, model.Monto_Solicitado, model.Plazo, dia_pago);
                                    //Recorremos encabezado de la tabla amortizacion
                                    foreach (DataRow row in tempData.Rows)
                                    {
                                        // For each row, Cuotas counts rows, Mont_Cuota keeps the
                                        // latest CUOTA and Interes_Total sums INTERES; the first
                                        // and last FECHA become the first and last payment dates.
                                        // With a single row only the last-date branch runs, so
                                        // Fec_Pago_Cuota keeps its default.
                                        Cuotas += 1;
                                        Mont_Cuota = Convert.ToDouble(row["CUOTA"]);
                                        Monto_Cuota = Convert.ToDouble(row["AMORTIZACION"]) + Monto_Cuota;
                                        Interes_Total = Convert.ToDouble(row["INTERES"]) + Interes_Total;
                                        if (Cuotas == tempData.Rows.Count)
                                        {
                                            Fec_Ultima_Cuota = Convert.ToDateTime(row["FECHA"]);
                                        }
                                        else if (Cuotas == 1)
                                        {
                                            Fec_Pago_Cuota = Convert.ToDateTime(row["FECHA"]);
                                        }
                                    }
                                }
                                else
                                {
                                    succe = false;
                                    message += "El plazo excede el maximo de cuotas que puede tener un Prestamo de caja rapida";
                                }
                            }
                            else
                            {
                                succe = false;
                                message += "El socio no tiene la antiguedad suficiente para este prestamo";
                            }
                        }
                        else
                        {
                            succe = false;
                            message += "Solo prestamos de Caja Rapida aplican al 1x1";
                        }

                    }
                    else if (model.Derecho == "1.5x1")
                    {
                        // Under 1.5x1, types 1 and 2 require 12 to 35 months and type 3 takes the
                        // same range with the term limit of 10; a member with 36 months or more
                        // gets the seniority message under this tier.
                        if (model.TipoPrestamo == 1)
                        {
                            if (Antiguedad_Soc >= 12 && Antiguedad_Soc < 36)
                            {

                                double CalcPorcenSalario = Convert.ToDouble(model.Salario) * Convert.ToDouble(0.40);
                                //Calculamos el % en Cuota Ahorro + Deuda + Aportacion 
                                double cal_Deuda = double.Parse(model.Cuota_Ahorro) + double.Parse(model.Saldo_Deuda) + double.Parse(model.Saldo_Aportacion);
                                Deuda_Tot_Cliente = cal_Deuda;
                                //Calculamos el % Total del ahorro
                                double cal_p_ahorro = double.Parse(model.Saldo_Ahorro) * 1.5;

                                Capacidad_Credito = CalcPorcenSalario - cal_Deuda;
                                // cap_ahorro here is the savings multiple minus the posted debt
                                // balance: savings 10000 at 1.5 with debt 3000 give 12000.
                                cap_ahorro = cal_p_ahorro - double.Parse(model.Saldo_Deuda);

                                //Llenamos la variable tempData con la tabla de amortizacion
                                tempData = TablaAmortizacion(dato_socio.TIPO_PAGO, model.Socio, model.TipoPrestamo, model.Monto_Solicitado, model.Plazo, dia_pago);
                                //Recorremos encabezado de la tabla amortizacion
                                foreach (DataRow row in tempData.Rows)
                                {
                                    Cuotas += 1;
                                    Mont_Cuota = Convert.ToDouble(row["CUOTA"]);
                                    Monto_Cuota = Convert.ToDouble(row["AMORTIZACION"]) + Monto_Cuota;
                                    Interes_Total = Convert.ToDouble(row["INTERES"]) + Interes_Total;

                                    if (Cuotas == tempData.Rows.Count)
                                    {
                                        Fec_Ultima_Cuota = Convert.ToDateTime(row["FECHA"]);
                                    }
                                    else if (Cuotas == 1)
                                    {
                                        //Fecha de pago de la primera cuota
                                        Fec_Pago_Cuota = Convert.ToDateTime(row["FECHA"]);
                                    }
                                }
                            }
                            else
                            {
                                succe = false;
                                message += "El socio no tiene la antiguedad suficiente para este prestamo";
                            }
                        }
                        else if (model.TipoPrestamo == 2)
                        {
                            if (Antiguedad_Soc >= 12 && Antiguedad_Soc < 36)
                            {
                                // For type 2, an existing type 2 application in state 1, 2, 4 or 6
                                // only adds a notice to message; succe is true in both outcomes,
                                // so the simulation still runs.
                                var prestamo_escolar = db.PRESTAMO_SOLICITUD.Where(p => p.TIPO_PRESTAMO == 2 && p.SOCIO == model.Socio && (p.ESTADO == 1 || p.ESTADO == 2 || p.ESTADO == 4 || p.ESTADO == 6)).ToList();
                                if (prestamo_escolar.Count() > 0)
                                {
                                    succe = true;
                                    message += "El socio ya tiene un prestamo escolar vigente o esta uno en proceso favor revizar";
                                }
                                else
                                {
                                    succe = true;
                                }

                                if (succe)
                                {
                                    double CalcPorcenSalario = Convert.ToDouble(model.Salario) * Convert.ToDouble(0.40);
                                    //Calculamos el % en Cuota Ahorro + Deuda + Aportacion
                                    double cal_Deuda = double.Parse(model.Cuota_Ahorro) + double.Parse(model.Saldo_Deuda) + double.Parse(model.Saldo_Aportacion);
                                    Deuda_Tot_Cliente = cal_Deuda;
                                    //Calculamos el % Total del ahorro
                                    double cal_p_ahorro = double.Parse(model.Saldo_Ahorro) * 1.5;

                                    Capacidad_Credito = CalcPorcenSalario - cal_Deuda;
                                    cap_ahorro = cal_p_ahorro - double.Parse(model.Saldo_Deuda);
                                    //Llenamos la variable tempData con la tabla de amortizacion
                                    tempData = TablaAmortizacion(dato_socio.TIPO_PAGO, model.Socio, model.TipoPrestamo, model.Monto_Solicitado, model.Plazo, dia_pago);
                                    //Recorremos encabezado de la tabla amortizacion
                                    foreach (DataRow row in tempData.Rows)
                                    {
                                        Cuotas += 1;
                                        Mont_Cuota = Convert.ToDouble(row["CUOTA"]);
                                        Monto_Cuota = Convert.ToDouble(row["AMORTIZACION"]) + Monto_Cuota;
                                        Interes_Total = Convert.ToDouble(row["INTERES"]) + Interes_Total;
                                        if (Cuotas == tempData.Rows.Count)
                                        {
                                            Fec_Ultima_Cuota = Convert.ToDateTime(row["FECHA"]);
                                        }
                                        else if (Cuotas == 1)
                                        {
                                            //Fecha de pago de la primera cuota
                                            Fec_Pago_Cuota = Convert.ToDateTime(row["FECHA"]);
                                        }
                                    }
                                }
                                else
                                {
                                    succe = false;
                                    message = "El estatus dio error";
                                }

                            }
                            else
                            {
                                succe = false;
                                message += "El socio no tiene la antiguedad suficiente para este prestamo";
                            }
                        }
                        else if (model.TipoPrestamo == 3)
                        {
                            if (Antiguedad_Soc >= 12 && Antiguedad_Soc < 36)
                            {
                                // Type 3 under 1.5x1 keeps the 10-installment limit of the 1x1
                                // case.
                                if (model.Plazo <= 10)
                                {

                                    double CalcPorcenSalario = double.Parse(model.Salario) * Convert.ToDouble(0.40);
                                    //Calculamos el % en Cuota Ahorro + Deuda + Aportacion
                                    double cal_Deuda = double.Parse(model.Cuota_Ahorro) + double.Parse(model.Saldo_Deuda) + double.Parse(model.Saldo_Aportacion);
                                    Deuda_Tot_Cliente = cal_Deuda;
                                    //Calculamos el % Total del ahorro
                                    double cal_p_ahorro = double.Parse(model.Saldo_Ahorro) * 1.5;

                                    Capacidad_Credito = CalcPorcenSalario - cal_Deuda;
                                    cap_ahorro = cal_p_ahorro;

                                    //Llenamos la variable tempData con la tabla de amortizacion
                                    tempData = TablaAmortizacion(dato_socio.TIPO_PAGO, model.Socio, model.TipoPrestamo, model.Monto_Solicitado, model.Plazo, dia_pago);
                                    //Recorremos encabezado de la tabla amortizacion
                                    foreach (DataRow row in tempData.Rows)
                                    {
                                        Cuotas += 1;
                                        Mont_Cuota = Convert.ToDouble(row["CUOTA"]);
                                        Monto_Cuota = Convert.ToDouble(row["AMORTIZACION"]) + Monto_Cuota;
                                        Interes_Total = Convert.ToDouble(row["INTERES"]) + Interes_Total;
                                        if (Cuotas == tempData.Rows.Count)
                                        {
                                            Fec_Ultima_Cuota = Convert.ToDateTime(row["FECHA"]);
                                        }
                                        else if (Cuotas == 1)
                                        {
                                            //Fecha de pago de la primera cuota
                                            Fec_Pago_Cuota = Convert.ToDateTime(row["FECHA"]);
                                        }
                                    }
                                }
                                else
                                {
                                    succe = false;
                                    message += "El plazo excede el maximo de cuotas que puede tener un Prestamo de caja rapida";
                                }
                            }
                            else
                            {
                                succe = false;
                                message += "El socio no tiene la antiguedad suficiente para este prestamo";
                            }
                        }
                    }
                    else if (model.Derecho == "2x1")
                    {
                        // 2x1 covers members with 36 months or more for types 1 and 2, and for
                        // type 3 with the term limit of 10.
                        if (model.TipoPrestamo == 1)
                        {
                            if (Antiguedad_Soc >= 36)
                            {

                                double CalcPorcenSalario = Convert.ToDouble(model.Salario) * Convert.ToDouble(0.40);
                                //Calculamos el % en Cuota Ahorro + Deuda + Aportacion
                                double cal_Deuda = double.Parse(model.Cuota_Ahorro) + double.Parse(model.Saldo_Deuda) + double.Parse(model.Saldo_Aportacion);
                                Deuda_Tot_Cliente = cal_Deuda;
                                //Calculamos el % Total del ahorro
                                double cal_p_ahorro = double.Parse(model.Saldo_Ahorro) * 2;

                                Capacidad_Credito = CalcPorcenSalario - cal_Deuda;
                                cap_ahorro = cal_p_ahorro - double.Parse(model.Saldo_Deuda);

                                //Llenamos la variable tempData con la tabla de amortizacion
                                tempData = TablaAmortizacion(dato_socio.TIPO_PAGO, model.Socio, model.TipoPrestamo, model.Monto_Solicitado, model.Plazo, dia_pago);
                                //Recorremos encabezado de la tabla amortizacion
                                foreach (DataRow row in tempData.Rows)
                                {
                                    Cuotas += 1;
                                    Mont_Cuota = Convert.ToDouble(row["CUOTA"]);
                                    Monto_Cuota = Convert.ToDouble(row["AMORTIZACION"]) + Monto_Cuota;
                                    Interes_Total = Convert.ToDouble(row["INTERES"]) + Interes_Total;

                                    if (Cuotas == tempData.Rows.Count)
                                    {
                                        Fec_Ultima_Cuota = Convert.ToDateTime(row["FECHA"]);
                                    }
                                    else if (Cuotas == 1)
                                    {
                                        //Fecha de pago de la primera cuota
                                        Fec_Pago_Cuota = Convert.ToDateTime(row["FECHA"]);
                                    }
                                }
                            }
                            else
                            {
                                succe = false;
                                message += "El socio no tiene la antiguedad suficiente para este prestamo";
                            }
                        }
                        else if (model.TipoPrestamo == 2)
                        {
                            if (Antiguedad_Soc >= 36)
                            {
                                var prestamo_escolar = db.PRESTAMO_SOLICITUD.Where(p => p.TIPO_PRESTAMO == 2 && p.SOCIO == model.Socio && (p.ESTADO == 1 || p.ESTADO == 2 || p.ESTADO == 4 || p.ESTADO == 6)).ToList();
                                if (prestamo_escolar.Count() > 0)
                                {
                                    succe = true;
                                    message += "El socio ya tiene un prestamo escolar vigente o esta uno en proceso favor revizar";
                                }
                                else
                                {
                                    succe = true;
                                }

                                if (succe)
                                {
                                    double CalcPorcenSalario = Convert.ToDouble(model.Salario) * Convert.ToDouble(0.40);
                                    //Calculamos el % en Cuota Ahorro + Deuda + Aportacion 
                                    double cal_Deuda = Convert.ToDouble(model.Cuota_Ahorro) + Convert.ToDouble(model.Saldo_Deuda) + Convert.ToDouble(model.Saldo_Aportacion);
                                    Deuda_Tot_Cliente = cal_Deuda;
                                    //Calculamos el % Total del ahorro
                                    double cal_p_ahorro = Convert.ToDouble(model.Saldo_Ahorro) * 2;

                                    Capacidad_Credito = CalcPorcenSalario - cal_Deuda;
                                    cap_ahorro = cal_p_ahorro - double.Parse(model.Saldo_Deuda);


                                    //Llenamos la variable tempData con la tabla de amortizacion
                                    tempData = TablaAmortizacion(dato_socio.TIPO_PAGO, model.Socio, model.TipoPrestamo, model.Monto_Solicitado, model.Plazo, dia_pago);
                                    //Recorremos encabezado de la tabla amortizacion
                                    foreach (DataRow row in tempData.Rows)
                                    {
                                        Cuotas += 1;
                                        Mont_Cuota = Convert.ToDouble(row["CUOTA"]);
                                        Monto_Cuota = Convert.ToDouble(row["AMORTIZACION"]) + Monto_Cuota;
                                        Interes_Total = Convert.ToDouble(row["INTERES"]) + Interes_Total;
                                        if (Cuotas == tempData.Rows.Count)
                                        {
                                            Fec_Ultima_Cuota = Convert.ToDateTime(row["FECHA"]);
                                        }
                                        else if (Cuotas == 1)
                                        {
                                            //Fecha de pago de la primera cuota
                                            Fec_Pago_Cuota = Convert.ToDateTime(row["FECHA"]);
                                        }
                                    }
                                }

                            }
                            else
                            {
                                succe = false;
                                message += "El socio no tiene la antiguedad suficiente para este prestamo";
                            }
                        }
                        else if (model.TipoPrestamo == 3)
                        {
                            if (Antiguedad_Soc >= 36)
                            {
                                if (model.Plazo <= 10)
                                {
                                    double CalcPorcenSalario = double.Parse(model.Salario) * Convert.ToDouble(0.40);
                                    //Calculamos el % en Cuota Ahorro + Deuda + Aportacion  
                                    double cal_Deuda = double.Parse(model.Cuota_Ahorro) + double.Parse(model.Saldo_Deuda) + double.Parse(model.Saldo_Aportacion);
                                    Deuda_Tot_Cliente = cal_Deuda;
                                    //Calculamos el % Total del ahorro
                                    double cal_p_ahorro = double.Parse(model.Saldo_Ahorro) * 1;
                                    // Type 3 under 2x1 uses a multiple of 1, the same as under
                                    // 1x1.
                                    Capacidad_Credito = CalcPorcenSalario - cal_Deuda;
                                    cap_ahorro = cal_p_ahorro;

                                    //Llenamos la variable tempData con la tabla de amortizacion
                                    tempData = TablaAmortizacion(dato_socio.TIPO_PAGO, model.Socio, model.TipoPrestamo, model.Monto_Solicitado, model.Plazo, dia_pago);
                                    //Recorremos encabezado de la tabla amortizacion
                                    foreach (DataRow row in tempData.Rows)
                                    {
                                        Cuotas += 1;
                                        Mont_Cuota = Convert.ToDouble(row["CUOTA"]);
                                        Monto_Cuota = Convert.ToDouble(row["AMORTIZACION"]) + Monto_Cuota;
                                        Interes_Total = Convert.ToDouble(row["INTERES"]) + Interes_Total;
                                        if (Cuotas == tempData.Rows.Count)
                                        {
                                            Fec_Ultima_Cuota = Convert.ToDateTime(row["FECHA"]);
                                        }
                                        else if (Cuotas == 1)
                                        {
                                            //Fecha de pago de la primera cuota
                                            Fec_Pago_Cuota = Convert.ToDateTime(row["FECHA"]);
                                        }
                                    }
                                }
                                else
                                {
                                    succe = false;
                                    message += "El plazo excede el maximo de cuotas que puede tener un Prestamo de caja rapida";
                                }
                            }
                            else
                            {
                                succe = false;
                                message += "El socio no tiene la antiguedad suficiente para este prestamo";
                            }
                        }
                    }

                    //Se calcula la cuota total segun el monto
                    Monto_Prestamo = Convert.ToDouble(model.Monto_Solicitado);
                    // Averages over the row count: 10000 over 12 rows with 1347.15 of total
                    // interest gives CtaMensCant 833.33 and CtaMensual 112.26, and this replaces
                    // the principal sum gathered in the loop. With no rows both divisions are by
                    // zero in double arithmetic and give infinity or NaN, not an exception.
                    Monto_Cuota_Aux = Convert.ToDouble(model.Monto_Solicitado) / Cuotas;
                    Monto_Cuota = Interes_Total / Cuotas;
                    Fec_Inicial = Fec_Pago_Cuota.ToString("dd/MM/yyyy");
                    Fec_Final = Fec_Ultima_Cuota.ToString("dd/MM/yyyy");

                    // Cap_Pago_aux and Cuota_Pago are the capacity and the last CUOTA, returned to
                    // the page as CapPago and CuotaPago.
                    Cap_Pago_aux = Capacidad_Credito;
                    Cuota_Pago = Mont_Cuota;

                    // Faltante_Capacidad, returned as CreditoDisp, is the shortfall: a capacity of
                    // 500 against an installment of 945.60 gives 445.60; when the capacity covers
                    // the installment it stays 0.
                    if (Cap_Pago_aux < Cuota_Pago)
                    {
                        Faltante_Capacidad = Cuota_Pago - Cap_Pago_aux;

                    }
                    //Si la consulta no tira nada es error
                    if (tempData.Rows.Count > 0)
                    {

                        // The rate shown on the temp loan comes from the same config row as the
                        // schedule's: loan type and the member's payment type.
                        var tasa_interes = db.PRESTAMO_CONFIG.Where(i => i.TIPO_PRESTAMO == model.TipoPrestamo && i.TIPO_PAGO == dato_socio.TIPO_PAGO).Select(i => i.INTERES).FirstOrDefault();

                        // Columns are read by position, index 1 FECHA through index 10
                        // APLICA_INTERES with PRESTAMO at 0 skipped, so this mapping must follow
                        // the column order set in TablaAmortizacion.
                        var Det_Temp = tempData.Rows.Cast<DataRow>().Select(row => new PRESTAMO_DETALLE_TEMP
                        {
                            FECHA = Convert.ToDateTime(row[1]),
                            SALDO_PRINCIPAL = Convert.ToDecimal(row[2]),
                            CUOTA = Convert.ToDecimal(row[3]),
                            CANT_CUOTA = Convert.ToInt32(row[4]),
                            INTERES = Convert.ToDecimal(row[5]),
                            AMORTIZACION = Convert.ToDecimal(row[6]),
                            FECHA_CREACION = Convert.ToDateTime(row[7]),
                            USUARIO_CREACION = row[8].ToString(),
                            PAGADA = row[9].ToString(),
                            APLICA_INTERES = Convert.ToBoolean(row[10])
                        }).ToList();
                        //Creamos el prestamo temporal

                        PRESTAMO_TEMP prestamo_temp = new PRESTAMO_TEMP()
                        {
                            SOCIO = model.Socio,
                            TIPO_PRESTAMO = model.TipoPrestamo,
                            MONEDA = 1,
                            MONTO = model.Monto_Solicitado,
                            PLAZO = model.Plazo,
                            RAZON = "Analisis de Credito",
                            REFERENCIA = 1,
                            ESTADO = 6,
                            FECHA_CREACION = DateTime.Now,
                            USUARIO_CREACION = User.Identity.GetUserName(),
                            FECHA_INICIO = Fec_Pago_Cuota,
                            FECHA_FIN = Fec_Ultima_Cuota,
                            FECHA_PAGO = fecha_periodo,
                            SOLICITUD = 0,
                            TASA_INTERES = tasa_interes,
                            INTERES_PRINCIPAL = Convert.ToDecimal(Interes_Total),
                            TOTAL = Convert.ToDecimal(Monto_Prestamo) + Convert.ToDecimal(Interes_Total),
                            DESEMBOLSO = "N",
                            TIPO_PAGO = dato_socio.TIPO_PAGO,
                            PERIODO = PeriodoInicio

                        };

                        // Details are attached through the navigation collection, so a single
                        // SaveChanges inserts the temp loan and all its rows. The temp loan
                        // records ESTADO 6, MONEDA 1, REFERENCIA 1 and SOLICITUD 0 as fixed
                        // values, and TOTAL as the amount plus summed interest, 11347.15 in the
                        // example above.
                        foreach (PRESTAMO_DETALLE_TEMP detalle in Det_Temp)
                        {
                            prestamo_temp.PRESTAMO_DETALLE_TEMP.Add(detalle);
                        }
                        //Grabamos en la base de datos
                        using (var context = new QuadeVanEntities())
                        using (var transaction = context.Database.BeginTransaction())
                        {

                            // The transaction wraps the single SaveChanges; on any exception it is
                            // rolled back, r is false, tempKey stays 0 and the message carries the
                            // exception text.
                            try
                            {
                                context.PRESTAMO_TEMP.Add(prestamo_temp);
                                context.SaveChanges();
                                idPrestamoTemp = prestamo_temp.ID;
                                // succe becomes true here when the temp loan is saved, whatever an
                                // earlier branch set.
                                succe = true;
                                transaction.Commit();
                            }
                            catch (Exception e)
                            {
                                transaction.Rollback();
                                Console.WriteLine("Error occurred.");
                                succe = false;
                                message = "Error al insertar los datos" + e.Message;
                            }
                        }

                    }
                }
                else
                {
                    succe = false;
                    message += "Para Realizar la consulta debe llenar todos los campos";
                }
            }
            else
            {
                succe = false;
                message += "Para Realizar la consulta debe llenar todos los campos";
            }
            ViewBag.TipoPrestamo = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION");
            // Amounts for display are N2 text, while CapPago, CuotaPago and CreditoDisp go out as
            // raw numbers; CtaMensual carries the average interest per row and InteresCta the last
            // CUOTA.
            return new JsonResult
            {
                Data = new
                {
                    r = succe,
                    m = message,
                    CapPago = Cap_Pago_aux,
                    CuotaPago = Cuota_Pago,
                    tempKey = idPrestamoTemp,
                    CreditoDisp = Faltante_Capacidad,
                    Monto = Monto_Prestamo.ToString("N2"),
                    Inter = Interes_Total.ToString("N2"),
                    CtaMensual = Monto_Cuota.ToString("N2"),
                    CtaMensCant = Monto_Cuota_Aux.ToString("N2"),
                    InteresCta = Mont_Cuota.ToString("N2"),
                    FechaPrimerPago = Fec_Inicial,
                    FechaUltimaCuota = Fec_Final
                }
            };
        }


        //Metodo para obtener los datos del socio para el simulador
        [HttpPost]
        public ActionResult GetDatoSocio(int Socio)
        {
            // Gathers a member's figures for the simulator: identity and salary, the opening
            // period, savings and debts, the seniority tier and two capacity figures. A missing
            // member or opening period ends with r false and a message; other missing lookups are
            // used without checks.
            bool succe = false;
            string msg = "";
            decimal salario_socio;
            string no_emp = "";
            string Nombre = "";
            string Departamento = "";
            string Salario = "";
            string Cuota_Ahorro = "";
            string ingreso_empresa = "";
            string Periodo_Inicio = "";
            string Saldo_Ahorro = "";
            string aportacion_periodo = "";
            string Cap_Pago_aux = "";
            string Cuota_Sugerida = "";
            string derecho = "";
            string cap_ahorro = "";
            string aportacion_monto = "";
            string deuda_monto = "";
            int Antiguedad = 0;
            decimal capacidadPago;
            decimal porSalario = 0;
            string PeriodoID = "";
            string PeriodoRecPrest = "";
            decimal ahorrosXPeriodo = 0;
            decimal aportacionesXPeriodo = 0;
            decimal aportacionTotal = 0;
            decimal saldoAhorroActual = 0;
            decimal cuotaPrestamoPeriodo = 0;
            decimal totalAyudaFuneral = 0;
            decimal ahorroAplicado = 0;



            if (!string.IsNullOrEmpty(Socio.ToString()))
            {
                //consultamos de la tabla de persona el socio por id
                var dato = db.PERSONA.Where(p => p.ID == Socio && p.FECHA_BAJA == null).FirstOrDefault();

                // Only a member with no FECHA_BAJA is found; an unknown or withdrawn member gives
                // "El numero de socio No existe".
                if (dato != null)
                {
                    succe = true;
                    no_emp = dato.NO_EMPLEADO;
                    Nombre = dato.NOMBRES;
                    // Departamento shows the name of the related AGENCIA1 record.
                    Departamento = dato.AGENCIA1.NOMBRE;
                    //Transformamos los datos a decimal
                    salario_socio = dato.SALARIO;
                    Salario = salario_socio.ToString("N2");
                    // salario_socio is reused to format the savings quota after the salary.
                    salario_socio = dato.CUOTA_AHORRO;
                    Cuota_Ahorro = salario_socio.ToString("N2");
                    ingreso_empresa = dato.FECHA_INGRESO.ToString("dd/MM/yyyy");

                    //Obtenemos el periodo de apertura de pago segun el tipo de pago del socio
                    Periodo_Inicio = db.spGetPeriodo(DateTime.Now.Date, dato.TIPO_PAGO, 2).FirstOrDefault();
                    // spGetPeriodo with flag 2 returns the opening period as text in NUMERO/YEAR
                    // form, as the split below expects; an empty result stops here with r false
                    // and the period message.
                    if (string.IsNullOrEmpty(Periodo_Inicio))
                    {
                        msg = "No a aperturado un periodo válido";
                        succe = false;

                    }
                    else
                    {
                        //Periodo de recepcion de la solicitud
                        PeriodoRecPrest = db.spGetPeriodo(dato.FECHA_INGRESO, dato.TIPO_PAGO, 2).FirstOrDefault();
                        //Obtenemos la deuda de aportacion del socio
                        ahorrosXPeriodo = QuadeVan.Models.LogicaNegocio.SolicitudLogic.Aportaciones(Socio);
                        // aportacion_monto holds the Aportaciones total as N2 text;
                        // ahorrosXPeriodo is then reused for the savings balance.
                        aportacion_monto = ahorrosXPeriodo.ToString("N2");
                        //Obtenemos el ahorro del socio
                        ahorrosXPeriodo = db.AHORRO.Where(a => a.SOCIO == Socio).Select(a => a.SALDO_ACTUAL).FirstOrDefault();
                        // Only the first AHORRO row of the member is read; with none the balance
                        // is 0.
                        Saldo_Ahorro = ahorrosXPeriodo.ToString("N2");
                        //Obtenemos la deuda de prestamo del socio
                        decimal deudaSocio = QuadeVan.Models.LogicaNegocio.SolicitudLogic.MontoPrestamo(Socio);
                        deuda_monto = deudaSocio.ToString("N2");
                        // Obtenemos la antiguedad del socio 
                        var antiguedad = db.PERSONA.Where(x => x.ID == Socio).Select(s => new
                        {
                            Antiguedad = DbFunctions.DiffMonths(s.FECHA_INGRESO, DateTime.Now)
                        }).FirstOrDefault();

                        // Seniority is counted in months up to the current time and decides the
                        // tier below.
                        Antiguedad = int.Parse(antiguedad.Antiguedad.ToString());
                        var antiguedadLetras = db.spGetAntiguedadLetras(Socio).FirstOrDefault();
                        //Obtenemos el periodo al cual esta asociado el socio
                        PeriodoID = db.spGetPeriodo(DateTime.Now.Date, dato.TIPO_PAGO, 1).FirstOrDefault();

                        //Obtenemos el periodo por tipo de pago
                        var get_period_by_id = db.PERIODO.Where(p => p.TIPO_PAGO == dato.TIPO_PAGO);

                        // Periods of the member's payment type labelled NUMERO/YEAR, searched by
                        // that text when the next period is needed.
                        var list_periodo = get_period_by_id.Select(p => new
                        {
                            Periodo = p.NUMERO + "/" + p.YEAR,
                            ID = p.ID
                        }).ToList();
                        //Obetenemos la fecha del periodo de referencia
                        string[] fecha1 = Periodo_Inicio.Split('/');
                        //Obtenemos los periodos asociados al socio de acuerdo al tipo de pago
                        var ppT = db.PERIODO.Where(p => p.ID.ToString() == PeriodoID && p.TIPO_PAGO == dato.TIPO_PAGO).FirstOrDefault();

                        //Si la cuenta esta cerrada, calculamos el proximo periodo
                        if (ppT.ESTADO == "C")
                        {
                            // When the current period is closed ("C"), PeriodoID and
                            // Periodo_Inicio move to the next period. Payment type 1 rolls over
                            // after number 26 and type 2 after 24, both to number 01 of the
                            // following year; other payment types keep the closed period.
                            int anio = 0;
                            if (ppT.TIPO_PAGO == 1)
                            {
                                int cant = 26;
                                int valor = Convert.ToInt32(ppT.NUMERO);

                                if (valor == cant)
                                {
                                    anio = Convert.ToInt32(ppT.YEAR) + 1;
                                    var PeriodoByYear = list_periodo.Where(p => p.Periodo == "01/" + anio).FirstOrDefault();
                                    // From here PeriodoID holds the ID of the found period, which
                                    // ToString turns into text, while Periodo_Inicio holds its
                                    // NUMERO/YEAR text. A missing next period leaves PeriodoByYear
                                    // null and this line throws.
                                    PeriodoID = PeriodoByYear.ID;
                                    Periodo_Inicio = PeriodoByYear.Periodo;
                                }
                                else
                                {
                                    // The next number is Periodo_Inicio's first part plus 1,
                                    // padded to two digits, so "09" becomes "10" and "07" becomes
                                    // "08"; the year also comes from that text, not from ppT.
                                    int rest_cuenta_pp = Convert.ToInt32(fecha1[0]) + 1;
                                    anio = Convert.ToInt32(fecha1[1]);
                                    var prox_cant = rest_cuenta_pp.ToString();
                                    if (rest_cuenta_pp.ToString().Length == 1)
                                    {
                                        prox_cant = "0" + rest_cuenta_pp.ToString();
                                    }

                                    string prox_periodo = prox_cant + "/" + anio;

                                    var PeriodoByYear = list_periodo.Where(p => p.Periodo == prox_periodo).FirstOrDefault();
                                    PeriodoID = PeriodoByYear.ID;
                                    Periodo_Inicio = PeriodoByYear.Periodo;
                                }

                            }
                            //Quincenal
                            else if (ppT.TIPO_PAGO == 2)
                            {
                                int cant = 24;
                                int valor = Convert.ToInt32(ppT.NUMERO);

                                if (valor == cant)
                                {
                                    anio = Convert.ToInt32(ppT.YEAR) + 1;
                                    var PeriodoByYear = list_periodo.Where(p => p.Periodo == "01/" + anio).FirstOrDefault();
                                    PeriodoID = PeriodoByYear.ID;
                                    Periodo_Inicio = PeriodoByYear.Periodo;
                                }
                                else
                                {
                                    int rest_cuenta_pp = Convert.ToInt32(fecha1[0]) + 1;
                                    anio = Convert.ToInt32(fecha1[1]);
                                    var prox_cant = rest_cuenta_pp.ToString();
                                    if (rest_cuenta_pp.ToString().Length == 1)
                                    {
                                        prox_cant = "0" + rest_cuenta_pp.ToString();
                                    }

                                    string prox_periodo = prox_cant + "/" + anio;

                                    var PeriodoByYear = list_periodo.Where(p => p.Periodo == prox_periodo).FirstOrDefault();
                                    PeriodoID = PeriodoByYear.ID;
                                    Periodo_Inicio = PeriodoByYear.Periodo;
                                }
                            }
                        }
                        //Obtenemos la capacidad de pago del socio por el periodo
                        cuotaPrestamoPeriodo = SolicitudLogic.PrestamoXPeriodo(Socio, PeriodoID, dato.TIPO_PAGO);
                        //Obtenemos la deuda de aportaciones del socio por el periodo
                        aportacionesXPeriodo = SolicitudLogic.AportacionesXPeriodo(Socio, PeriodoID);
                        // aportacion_periodo is the period's contribution figure as N2 text,
                        // parsed back later for porSalario.
                        aportacion_periodo = aportacionesXPeriodo.ToString("N2");

                        // The tier text here must match the Derecho values the simulator POST
                        // accepts. Members under 2 months get no tier, and montoDerecho below stays 0
                        // before the debt is subtracted.
                        if (Antiguedad >= 2 && Antiguedad < 12)
                        {
                            derecho = "1x1";
                        }
                        else if (Antiguedad >= 12 && Antiguedad < 36)
                        {
                            derecho = "1.5x1";
                        }
                        else if (Antiguedad >= 36)
                        {
                            derecho = "2x1";
                        }

                        decimal montoDerecho = 0;

                        // The period's FECHA_HASTA is looked up by comparing ID as text with
                        // PeriodoID.
                        DateTime fecha = db.PERIODO.Where(f => f.ID.ToString() == PeriodoID).Select(f => f.FECHA_HASTA).FirstOrDefault();
                        decimal tipoCambio = SolicitudLogic.GetTipoCambio(fecha);
                        // Unpaid funeral-aid amounts of the member in this period are summed; with
                        // none, totalAyudaFuneral stays 0.
                        List<decimal> dep_funl = db.AYUDA_FUNERAL_DET.Where(f => f.PERIODO.ToString() == PeriodoID && f.SOCIO == Socio && f.PAGADO == "N").Select(f => f.MONTO).ToList();
                        if (dep_funl.Count > 0)
                            totalAyudaFuneral = dep_funl.Sum();

                        // A positive result from spGetAplicacionAhorro becomes ahorroAplicado,
                        // which enters only the suggested-quota percentage.
                        var aplicaAhorros = db.spGetAplicacionAhorro(Socio, PeriodoID, dato.TIPO_PAGO).FirstOrDefault();
                        if (aplicaAhorros > 0)
                        {
                            ahorroAplicado = Convert.ToDecimal(aplicaAhorros);
                        }

                        //Obtenemos mediante el socio y periodo de pago el saldo del ahorro aplicado
                        var montoAhorroPeriodo = db.AHORRO.Join(db.AHORRO_DETALLE, a => a.ID, b => b.AHORRO, (a, b) => new
                        {
                            a,
                            b
                        }).Where(h => h.a.SOCIO == Socio && h.b.PERIODO == PeriodoID && h.b.TRANSACCION == "E" && h.b.EXTRAORDINARIO == false).Select(h => h.b.MONTO).FirstOrDefault();

                        // The savings balance counts only when the member has a regular deposit
                        // ("E", not extraordinary) in this period; otherwise saldoAhorroActual
                        // stays 0, and so does the tier amount below before debt.
                        if (montoAhorroPeriodo > 0)
                        {
                            // Saldo_Ahorro is N2 text, so the balance comes back rounded to two
                            // decimals through a culture-dependent parse.
                            saldoAhorroActual = Convert.ToDecimal(Saldo_Ahorro);
                        }

                        //formula para calculo de capacidad de credito
                        aportacionTotal = Convert.ToDecimal(aportacion_monto);
                        // CP is contributions plus counted savings minus loan debt: 500 + 10000 −
                        // 3000 gives 7500.
                        capacidadPago = aportacionTotal + saldoAhorroActual - Convert.ToDecimal(deuda_monto);


                        Cap_Pago_aux = capacidadPago.ToString("N2");

                        // The tier multiplies the counted savings by 1, 1.5 or 2 before the debt
                        // is taken off: savings 10000 at 2x1 with debt 5000 give 15000, returned
                        // as saldoaAhrro.
                        if (derecho == "1x1")
                        {
                            montoDerecho = saldoAhorroActual * 1;
                        }
                        else if (derecho == "1.5x1")
                        {
                            montoDerecho = saldoAhorroActual * 1.5m;
                        }
                        else if (derecho == "2x1")
                        {
                            montoDerecho = saldoAhorroActual * 2;
                        }

                        montoDerecho = montoDerecho - Convert.ToDecimal(deuda_monto);

                        cap_ahorro = montoDerecho.ToString("N2");

                        // PorSalario is 40% of salary minus the period's loan installment, the
                        // savings quota, the period's contributions and unpaid funeral aid: a
                        // salary of 20000 gives 8000, and with 1500, 1000, 500 and 0 it leaves
                        // 5000.
                        porSalario = dato.SALARIO * 0.4m;
                        porSalario = porSalario - cuotaPrestamoPeriodo - Convert.ToDecimal(Cuota_Ahorro) - Convert.ToDecimal(aportacion_periodo) - totalAyudaFuneral;

                        // The suggested quota is the savings quota plus applied savings as a
                        // percentage of salary: (1000 + 0) / 20000 × 100 gives "5.00%". A salary
                        // of 0 makes the decimal division throw.
                        decimal calSugerida = (Convert.ToDecimal(Cuota_Ahorro) + ahorroAplicado) / Convert.ToDecimal(Salario) * 100;

                        Cuota_Sugerida = calSugerida.ToString("N2") + "%";
                    }
                }
                else
                {
                    msg = "El numero de socio No existe";
                    succe = false;
                }
            }
            // Several keys differ from their contents: fish is the contribution total, cuotaFija
            // the tier text and saldoaAhrro the tier amount after debt.
            return new JsonResult
            {
                Data = new
                {
                    r = succe,
                    m = msg,
                    Socio = no_emp,
                    Nombre = Nombre,
                    Departamento = Departamento,
                    Salario = Salario,
                    Cuota_Ahorro = Cuota_Ahorro,
                    ingreso_empresa = ingreso_empresa,
                    FechaPrestamo = Periodo_Inicio,
                    fish = aportacionTotal.ToString("N2"),
                    SaldoAhorro = saldoAhorroActual.ToString("N2"),
                    deudaXPrestamo = deuda_monto,
                    AportXPeriodo = aportacion_periodo,
                    PeriodoRecPrest,
                    Antiguedad = Antiguedad,
                    cuotaFija = derecho,
                    saldoaAhrro = cap_ahorro,
                    PorSalario = porSalario,
                    CP = Cap_Pago_aux,
                    Cuota_Sugerida
                }
            };
        }


        //Reporte de amortizacion
        public ActionResult FormatoAmortizacionSimular(int? NoPrestamo)
        {
            // NoPrestamo goes into the report's first parameter, hidden from the viewer.
            rptAmortizacionSimular report = new rptAmortizacionSimular();

            report.Parameters[0].Value = NoPrestamo;
            report.Parameters[0].Visible = false;

            // A null NoPrestamo gives empty text, so the label reads "No hay prestamo" while the
            // report still receives null.
            if (!string.IsNullOrEmpty(NoPrestamo.ToString()))
            {
                ViewBag.DatosPrestamo = "Número de Analisis: " + NoPrestamo;
            }
            else
            {
                ViewBag.DatosPrestamo = "No hay prestamo";
            }

            return View(report);
        }

        public ActionResult Prestamos_Reest(int? socio)
        {
            // Passes the member ID as the report's hidden first parameter.
            rptPrestamo_Reest report = new rptPrestamo_Reest();
            report.Parameters[0].Value = socio;
            report.Parameters[0].Visible = false;

            return View(report);
        }

        //Reporte de colocacion de prestamo
        [HttpPost]
        public ActionResult ColocacionPrestamos(Hist_AportacionesViewModels Hist)
        {
            // Post-redirect-get: the posted range is sent to the GET action as pInicio and pFin in
            // the query string, so the report page can be reloaded without posting again.
            return RedirectToAction("ColocacionPrestamos", "Prestamo_Solicitud", new { pInicio = Hist.PpInicio, pFin = Hist.PpFin });
        }

        public ActionResult ColocacionPrestamos(string pInicio, string pFin)
        {
            // Both period bounds go to hidden report parameters 0 and 1 in that order; the
            // balance, approval and portfolio reports below take their ranges the same way.
            rptColocacionPrestamos report = new rptColocacionPrestamos();
            report.Parameters[0].Value = pInicio;
            report.Parameters[0].Visible = false;

            report.Parameters[1].Value = pFin;
            report.Parameters[1].Visible = false;

            return View(report);
        }

        //Reporte de saldo por agencias
        [HttpPost]
        public ActionResult SaldosPorAgencia(Hist_AportacionesViewModels Hist)
        {
            // Same redirect as ColocacionPrestamos, targeting the agency balance report.
            return RedirectToAction("SaldosPorAgencia", "Prestamo_Solicitud", new { pInicio = Hist.PpInicio, pFin = Hist.PpFin });
        }

        public ActionResult SaldosPorAgencia(string pInicio, string pFin)
        {
            rptSaldoAgencias report = new rptSaldoAgencias();
            report.Parameters[0].Value = pInicio;
            report.Parameters[0].Visible = false;

            report.Parameters[1].Value = pFin;
            report.Parameters[1].Visible = false;

            return View(report);
        }

        //Reporte de solicitudes aprobadas y denegadas
        [HttpPost]
        public ActionResult SolicitudesAprobadasDenenegadas(Hist_AportacionesViewModels Hist)
        {
            // Same redirect for the approved and denied applications report.
            return RedirectToAction("SolicitudesAprobadasDenenegadas", "Prestamo_Solicitud", new { pInicio = Hist.PpInicio, pFin = Hist.PpFin });
        }

        public ActionResult SolicitudesAprobadasDenenegadas(string pInicio, string pFin)
        {
            rptSolicitudesAprobadasDenenegadas report = new rptSolicitudesAprobadasDenenegadas();
            report.Parameters[0].Value = pInicio;
            report.Parameters[0].Visible = false;

            report.Parameters[1].Value = pFin;
            report.Parameters[1].Visible = false;

            return View(report);
        }

        //Reporte de cartera (Colocacion, recuperacion, Vigente, Mora y saldo)
        [HttpPost]
        public ActionResult Cartera(Hist_AportacionesViewModels Hist)
        {
            // Same redirect for the portfolio report.
            return RedirectToAction("Cartera", "Prestamo_Solicitud", new { pInicio = Hist.PpInicio, pFin = Hist.PpFin });
        }


        public ActionResult Cartera(string pInicio, string pFin)
        {
            rptCarteras report = new rptCarteras();
            report.Parameters[0].Value = pInicio;
            report.Parameters[0].Visible = false;

            report.Parameters[1].Value = pFin;
            report.Parameters[1].Visible = false;

            return View(report);
        }

        // GET: /Prestamo_Solicitud/Delete/5

        public ActionResult Delete(int? id)
        {
            // Confirmation page: 400 without an id, 404 when no application matches.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            PRESTAMO_SOLICITUD pRESTAMO_SOLICITUD = db.PRESTAMO_SOLICITUD.Find(id);
            if (pRESTAMO_SOLICITUD == null)
            {
                return HttpNotFound();
            }
            return View(pRESTAMO_SOLICITUD);
        }

        // POST: /Prestamo_Solicitud/Delete/5

        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // An unknown id gives null from Find and Remove then throws; the POST must carry the
            // anti-forgery token checked by the attribute above.
            PRESTAMO_SOLICITUD pRESTAMO_SOLICITUD = db.PRESTAMO_SOLICITUD.Find(id);
            db.PRESTAMO_SOLICITUD.Remove(pRESTAMO_SOLICITUD);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the shared context created with the controller; the per-action contexts
                // are closed by their own using blocks.
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        public ActionResult FormatoSolicitud()
        {

            // Renders the blank application form report with no parameters set.
            rptFormatSolicitudPrestamo report = new rptFormatSolicitudPrestamo();
            return View(report);
        }
    }
}
