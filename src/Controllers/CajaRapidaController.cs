/*
 * Backs the quick-loan desk: member and period lookups, seniority and payment-capacity checks,
 * level-payment schedules stored as loans, analysis drafts or savings withdrawals, and plain CRUD
 * and report pages over CAJA records. Most loan actions read balances through SolicitudLogic,
 * build a DataTable with TablaAmortizacion, summarize it with ResumirTabla, map its rows to detail
 * entities with CrearDetalle, and save the header with its details in a fresh context inside a
 * transaction. The shared db context serves lookups and the CAJA pages for the controller's
 * lifetime. Loan actions answer JSON carrying a result flag, a message and the computed figures,
 * with zeros on refusal.
 */
namespace QuadeVan.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity;
    using System.Data.Entity.Core;
    using System.Data.Entity.Validation;
    using System.Linq;
    using System.Net;
    using System.Web.Mvc;
    using Microsoft.AspNet.Identity;
    using QuadeVan.Models;
    using QuadeVan.Models.LogicaNegocio;
    using QuadeVan.Models.ViewModels;
    using QuadeVan.Reports.Caja;
    using QuadeVan.Reports.Planilla;
    using QuadeVan.Reports.Solicitud;

    /// <summary>
    /// The Administrador role is the one role named for every action of the controller, so no
    /// action here is open to other roles through this attribute.
    /// </summary>
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public class CajaRapidaController : Controller
    {
        /// <summary>
        /// Snapshot of every PERSONA row, former members included, projected to id, employee
        /// number, name and cedula. It is filled in the constructor and reaches views only through
        /// ViewBag.PersonaList.
        /// </summary>
        private List<getDetailsSocio> _datoPersona;
        /// <summary>
        /// Context shared by the lookups and the CAJA pages for the controller's lifetime and
        /// released in Dispose. The loan-saving actions open separate contexts, so entities they
        /// add are never tracked by this one.
        /// </summary>
        private QuadeVanEntities db = new QuadeVanEntities();

        /// <summary>
        /// MVC builds a new controller for each request, so every request to any action loads the
        /// whole PERSONA projection before the action itself runs.
        /// </summary>
        public CajaRapidaController()
        {
            // The projection runs in the database, so only these four columns are read, for every
            // person whether or not FECHA_BAJA is set.
            _datoPersona = db.PERSONA.Select(t => new getDetailsSocio
            {
                Id = t.ID,
                Empleado = t.NO_EMPLEADO,
                Name = t.NOMBRES,
                Cedula = t.CEDULA
            }).ToList();
            // ViewBag already exists in the constructor, so the list reaches whichever view the
            // action goes on to render.
            ViewBag.PersonaList = _datoPersona;
        }

        /// <summary>
        /// Lists every CAJA row with its fund type, transaction type and person loaded eagerly, so
        /// the view can show their fields without one extra query per row.
        /// </summary>
        public ActionResult Index()
        {
            var caja = db.CAJA.Include(c => c.TIPO_FONDO).Include(c => c.TRANSACCION_CAJA).Include(c => c.PERSONA);
            return View(caja.ToList());
        }

        /// <summary>
        /// Builds a level-payment schedule. Each installment is Monto·tasa / (1 − (1+tasa)^−Plazo),
        /// with tasa the configured percent divided by 100; each row's interest is the running
        /// balance times tasa and the rest of the installment repays principal. Example: Monto
        /// 1000, rate 2, Plazo 3 gives cuota 346.7547; row 1 has interest 20, principal 326.7547
        /// and balance 673.2453; row 2 interest 13.4649 and balance 339.9555; row 3 ends with a
        /// balance of about zero.
        /// </summary>
        public DataTable TablaAmortizacion(int Tipo_Pago, int Socio, int Tipo_Prestamo, decimal Monto, int Plazo, DateTime fechas)
        {
            DataTable tabla = CrearTablaAmortizacion();
            DateTime fechaCuota = default(DateTime);

            // The rate comes from the first PRESTAMO_CONFIG row for this loan type and payment
            // type, or 0 when none matches. A rate of 0 makes factor 0 and cuota NaN, so no row
            // passes the principal test and the table comes back empty, which the callers read as
            // nothing to save.
            decimal interes = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == Tipo_Prestamo && c.TIPO_PAGO == Tipo_Pago).Select(c => c.INTERES).FirstOrDefault();

            double tasa = Convert.ToDouble(interes) / 100d;
            double saldo = Convert.ToDouble(Monto);
            // Computed once because the installment depends only on Monto, tasa and Plazo; every
            // row carries the same cuota and only its split between interest and principal
            // changes.
            double factor = 1d - Math.Pow(1d + tasa, -Plazo);

            // numero runs from 1 to Plazo, so a Plazo of 0 or less returns the empty table with
            // its columns only.
            for (int numero = 1; numero <= Plazo; numero++)
            {
                double interesCuota = saldo * tasa;
                // Rounded to four decimals before the split, so the final balance can land a few
                // ten-thousandths away from zero instead of exactly on it.
                double cuota = Math.Round(Convert.ToDouble(Monto) * tasa / factor, 4);
                double amortizacion = cuota - interesCuota;
                // saldo is the balance after this payment, and that is the value written to
                // SALDO_PRINCIPAL for the row.
                saldo = saldo - amortizacion;

                // Rows whose principal portion is not positive are skipped without advancing the
                // date, while numero still counts them. CANT_CUOTA can therefore show gaps.
                if (amortizacion > 0d)
                {
                    // Interval in days for the payment type, queried again for each kept row. A
                    // missing payment type or a null DIAS converts to 0, which gives every row the
                    // same date.
                    int? dias = db.TIPO_PAGO.Where(d => d.ID == Tipo_Pago).Select(d => d.DIAS).FirstOrDefault();
                    DateTime fecha;
                    // Row 1 always takes the given first payment date; later rows step by dias
                    // from it, so row n falls on fechas plus (n−1)·dias when nothing is skipped,
                    // e.g. offsets 0, 15 and 30 for a 15-day type.
                    if (numero == 1)
                    {
                        fecha = fechas;
                    }
                    else
                    {
                        // Year 1 means fechaCuota still holds default(DateTime), i.e. no later row
                        // has been dated yet, so that row starts from fechas instead.
                        if (fechaCuota.Year != 1)
                        {
                            fechaCuota = fechaCuota.AddDays(Convert.ToDouble(dias));
                        }
                        else
                        {
                            fechaCuota = fechas.AddDays(Convert.ToDouble(dias));
                        }
                        fecha = fechaCuota;
                    }
                    // AgregarFila fills the row in the column layout set by
                    // CrearTablaAmortizacion.
                    AgregarFila(tabla, fecha, saldo, cuota, numero, interesCuota, amortizacion);
                }
            }
            return tabla;
        }

        /// <summary>
        /// Prepares the simulation form: only deduction types 1 and 2 are offered, and loan type 3,
        /// the one type the loan checks below accept, is preselected.
        /// </summary>
        public ActionResult Consulta()
        {
            ViewBag.TIPO_DEDUCCION = new SelectList(db.TIPO_DEDUCCION.Where(x => x.ID == 1 || x.ID == 2), "ID", "DESCRIPCION");
            ViewBag.TipoPrestamo = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION", 3);
            return View();
        }

        /// <summary>
        /// Same form data as Consulta, except that every deduction type is offered.
        /// </summary>
        public ActionResult AplicacionPrestamo()
        {
            ViewBag.TIPO_DEDUCCION = new SelectList(db.TIPO_DEDUCCION, "ID", "DESCRIPCION");
            ViewBag.TipoPrestamo = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION", 3);
            return View();
        }

        /// <summary>
        /// Autocomplete for active members, those with FECHA_BAJA null. Name is built as the ID
        /// followed by NOMBRES and the text filter runs on that string, so part of a member id or
        /// part of a name both match; antiguedad is the month difference from FECHA_INGRESO to now.
        /// DenyGet answers only non-GET requests, in line with the HttpPost attribute.
        /// </summary>
        [HttpPost]
        public JsonResult BuscarSocio(string nombre)
        {
            List<AutoCompleteCustom> socios = db.PERSONA
                .Where(x => x.FECHA_BAJA == null)
                .Select(a => new AutoCompleteCustom
                {
                    Id = a.ID,
                    Empleado = a.NO_EMPLEADO,
                    Cedula = a.CEDULA,
                    Name = a.ID + " " + a.NOMBRES,
                    Salario = a.SALARIO,
                    Cuota = a.CUOTA_AHORRO,
                    Tipo_Pago = a.TIPO_PAGO,
                    antiguedad = DbFunctions.DiffMonths(a.FECHA_INGRESO, DateTime.Now)
                })
                .Where(z => z.Name.Contains(nombre))
                .ToList();
            return Json(socios, JsonRequestBehavior.DenyGet);
        }

        /// <summary>
        /// Returns the periods of one payment type, each with NUMERO/YEAR as text and the period ID
        /// as value. Json without JsonRequestBehavior.AllowGet refuses GET requests, so the client
        /// has to POST. This same NUMERO/YEAR text is what Calcular_MembresiaPricesmart matches its
        /// Periodo argument against.
        /// </summary>
        public JsonResult GetPeriodos(int tipo_pago)
        {
            List<getDetailsPeriodo> periodos = db.PERIODO
                .Where(p => p.TIPO_PAGO == tipo_pago)
                .Select(p => new getDetailsPeriodo { Text = p.NUMERO + "/" + p.YEAR, Value = p.ID })
                .ToList();
            // A SelectList serializes as an array of SelectListItem objects, whose Text and Value
            // fields the client reads for its dropdown.
            return Json(new SelectList(periodos, "Value", "Text"));
        }

        /// <summary>
        /// Shows the credit availability form with every loan type to choose from.
        /// </summary>
        public ActionResult Disponibilidad_Credito()
        {
            ViewBag.TipoPrestamo = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION");
            return View();
        }

        /// <summary>
        /// Credit analysis: checks the amount cap and the member's seniority against the chosen
        /// derecho, works out the savings-based entitlement and the payment capacity, builds the
        /// schedule and stores it as a PRESTAMO_TEMP draft whose ID returns as prestamo. It saves
        /// even when the installment exceeds capacity; the shortfall is only reported in
        /// diferencia. All figures start at zero, so a refused request still returns the full JSON
        /// shape.
        /// </summary>
        [HttpPost]
        public JsonResult Disponibilidad_Credito(DisponibilidadViewModel model)
        {
            bool result = false;
            string mensaje = "";
            double ahorros = 0d;
            double montoPrestamos = 0d;
            double montoPrestamosRes = 0d;
            double derecho = 0d;
            double capacidad = 0d;
            double cuota = 0d;
            double amortizacion = 0d;
            double interes = 0d;
            double total = 0d;
            double diferencia = 0d;
            double sumaCuotas = 0d;
            int cantPrestamos = 0;
            int cantPrestamosRes = 0;
            int cuotas = 0;
            int prestamo = 0;
            decimal aportaciones = 0m;
            DateTime fechaInicio = default(DateTime);
            DateTime fechaFin = default(DateTime);
            DataTable tabla = new DataTable();

            // Socio and TipoPrestamo are ints, whose string form is never empty, so of the three
            // tests only an empty derecho sends the request to the final else.
            if (!string.IsNullOrEmpty(model.Socio.ToString()) && !string.IsNullOrEmpty(model.derecho) && !string.IsNullOrEmpty(model.TipoPrestamo.ToString()))
            {
                // Seniority in whole months since FECHA_INGRESO; the tier bounds below are in
                // months.
                int antiguedad = ObtenerAntiguedad(model.Socio);
                // Savings scale the entitlement, loan and contribution balances reduce the
                // capacity, and the loan counts and balances are only echoed back to the client.
                decimal saldoAhorro = SolicitudLogic.Ahorros(model.Socio);
                decimal saldoPrestamos = SolicitudLogic.MontoPrestamo(model.Socio);
                decimal saldoAportaciones = SolicitudLogic.Aportaciones(model.Socio);
                decimal saldoPrestamosRes = SolicitudLogic.MontoPrestamoRes(model.Socio);
                int numeroPrestamos = SolicitudLogic.CantPrestamo(model.Socio);
                int numeroPrestamosRes = SolicitudLogic.CantPrestamoRes(model.Socio);
                double disponible = 0d;
                double capacidadPago = 0d;

                // fechaPago is the FECHA_HASTA of the chosen period, which must belong to the
                // requested payment type, or default(DateTime) when none does. The first
                // installment then falls one payment interval later, e.g. the period end plus 15
                // days for a 15-day type.
                DateTime fechaPago = db.PERIODO.Where(p => p.ID == model.periodo && p.TIPO_PAGO == model.TipoPago).Select(p => p.FECHA_HASTA).FirstOrDefault();
                int? dias = db.TIPO_PAGO.Where(t => t.ID == model.TipoPago).Select(t => t.DIAS).FirstOrDefault();
                DateTime fechaPrimerPago = fechaPago.AddDays(Convert.ToDouble(dias));
                aportaciones = saldoAportaciones;

                // Amounts of 2000 or more are refused; 1999.99 still passes.
                if (model.Monto_solicitado < 2000m)
                {
                    double factor = 0d;
                    bool califica = false;

                    // Tiers: 1x1 needs 2 to 11 months and gives factor 1, 1.5x1 needs 12 to 35
                    // months and gives 1.5, 2x1 needs 36 months or more and gives 2, each only for
                    // loan type 3. A tier below the member's seniority is refused too, e.g. 40
                    // months with 1x1. An unknown derecho, or 1.5x1 or 2x1 with another loan type,
                    // leaves califica false with an empty message.
                    if (model.derecho == "1x1")
                    {
                        if (model.TipoPrestamo == 3)
                        {
                            if (antiguedad >= 2 && antiguedad < 12)
                            {
                                factor = 1d;
                                califica = true;
                            }
                            else
                            {
                                result = false;
                                mensaje = "El socio no tiene la antiguedad suficiente para este prestamo";
                            }
                        }
                        else
                        {
                            result = false;
                            mensaje = "Solo prestamos de Caja Rapida aplican al 1x1";
                        }
                    }
                    else if (model.derecho == "1.5x1")
                    {
                        if (model.TipoPrestamo == 3)
                        {
                            if (antiguedad >= 12 && antiguedad < 36)
                            {
                                factor = 1.5;
                                califica = true;
                            }
                            else
                            {
                                result = false;
                                mensaje = "El socio no tiene la antiguedad suficiente para este prestamo";
                            }
                        }
                    }
                    else if (model.derecho == "2x1" && model.TipoPrestamo == 3)
                    {
                        if (antiguedad >= 36)
                        {
                            factor = 2d;
                            califica = true;
                        }
                        else
                        {
                            result = false;
                            mensaje = "El socio no tiene la antiguedad suficiente para este prestamo";
                        }
                    }

                    // Only a qualifying request builds a schedule; otherwise tabla stays empty and
                    // the save below is skipped.
                    if (califica)
                    {
                        // Capacity is 40% of the posted salary minus the posted savings quota, the
                        // loan balance and the contributions: salary 1000 gives 400, and 400 − (50
                        // + 100 + 20) leaves 230. The entitlement is savings times factor, e.g.
                        // 600 × 1.5 = 900.
                        double limite = Convert.ToDouble(model.Salario) * 0.4;
                        double deducciones = Convert.ToDouble(model.Cuota_Ahorro) + Convert.ToDouble(saldoPrestamos) + Convert.ToDouble(saldoAportaciones);
                        disponible = Convert.ToDouble(saldoAhorro) * factor;
                        capacidadPago = limite - deducciones;
                        // fechaPrimerPago becomes the date of row 1; later rows step from it
                        // inside TablaAmortizacion.
                        tabla = TablaAmortizacion(model.TipoPago, model.Socio, model.TipoPrestamo, model.Monto_solicitado, model.plazo, fechaPrimerPago);

                        // ResumirTabla yields the row count, the last row's installment, the
                        // summed principal, interest and installments, and the first and last
                        // dates.
                        ResumenTabla resumen = ResumirTabla(tabla);
                        cuotas = resumen.Cuotas;
                        cuota = resumen.Cuota;
                        amortizacion = resumen.Amortizacion;
                        interes = resumen.Interes;
                        sumaCuotas = resumen.SumaCuotas;
                        fechaInicio = resumen.FechaInicio;
                        fechaFin = resumen.FechaFin;
                        result = true;
                    }

                    // These copies run for every request under the cap, qualifying or not, so a
                    // refusal still shows the member's balances and counts.
                    derecho = disponible;
                    cantPrestamos = numeroPrestamos;
                    cantPrestamosRes = numeroPrestamosRes;
                    montoPrestamos = Convert.ToDouble(saldoPrestamos);
                    montoPrestamosRes = Convert.ToDouble(saldoPrestamosRes);
                    ahorros = Convert.ToDouble(saldoAhorro);
                    capacidad = capacidadPago;
                    total = sumaCuotas;
                    // diferencia is how far the installment exceeds capacity, and 0 when capacity
                    // covers it: cuota 346.75 against capacity 230 gives 116.75. On a refusal both
                    // are 0 and diferencia stays 0.
                    if (capacidad < cuota)
                    {
                        diferencia = cuota - capacidad;
                    }

                    // Rows exist only when the request qualified and the configured rate was above
                    // zero.
                    if (tabla.Rows.Count > 0)
                    {
                        // The rate of the same configuration row as the schedule's (TablaAmortizacion).
                        decimal tasa = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == model.TipoPrestamo && c.TIPO_PAGO == model.TipoPago).Select(c => c.INTERES).FirstOrDefault();

                        // Columns are read by position in the order CrearTablaAmortizacion
                        // defines, skipping position 0 (PRESTAMO); reordering those columns would
                        // shift every field. The link to the header comes from adding the rows to
                        // its collection below.
                        List<PRESTAMO_DETALLE_TEMP> detalle = tabla.Rows.Cast<DataRow>().Select(row => new PRESTAMO_DETALLE_TEMP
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

                        // A separate context holds the draft and its rows as one unit of work,
                        // apart from the shared db context.
                        using (QuadeVanEntities contexto = new QuadeVanEntities())
                        {
                            // Fixed values: currency 1, reference 1, state 6, DESEMBOLSO N,
                            // SOLICITUD 0 and the analysis reason text. TOTAL is the sum of all
                            // installments and INTERES_PRINCIPAL the summed interest.
                            PRESTAMO_TEMP prestamoTemp = new PRESTAMO_TEMP
                            {
                                SOCIO = model.Socio,
                                TIPO_PRESTAMO = model.TipoPrestamo,
                                MONEDA = 1,
                                MONTO = model.Monto_solicitado,
                                PLAZO = model.plazo,
                                RAZON = "Analisis de Credito",
                                REFERENCIA = 1,
                                ESTADO = 6,
                                FECHA_CREACION = DateTime.Now,
                                USUARIO_CREACION = User.Identity.GetUserName(),
                                FECHA_INICIO = fechaInicio,
                                FECHA_FIN = fechaFin,
                                FECHA_PAGO = fechaPago,
                                SOLICITUD = 0,
                                TASA_INTERES = tasa,
                                INTERES_PRINCIPAL = Convert.ToDecimal(interes),
                                TOTAL = Convert.ToDecimal(total),
                                DESEMBOLSO = "N",
                                TIPO_PAGO = model.TipoPago,
                                PERIODO = model.periodo
                            };

                            foreach (PRESTAMO_DETALLE_TEMP item in detalle)
                            {
                                prestamoTemp.PRESTAMO_DETALLE_TEMP.Add(item);
                            }

                            // One SaveChanges inserts the header and every detail row, and the
                            // header ID is read after it and before the commit. Only
                            // EntityException is turned into a message; any other exception leaves
                            // the action, and the uncommitted transaction is rolled back when the
                            // using block disposes it.
                            using (DbContextTransaction transaccion = contexto.Database.BeginTransaction())
                            {
                                try
                                {
                                    contexto.PRESTAMO_TEMP.Add(prestamoTemp);
                                    contexto.SaveChanges();
                                    prestamo = prestamoTemp.ID;
                                    result = true;
                                    transaccion.Commit();
                                }
                                catch (EntityException ex)
                                {
                                    transaccion.Rollback();
                                    Console.WriteLine("Error occurred.");
                                    result = false;
                                    mensaje = "Error al insertar los datos" + ex.Message;
                                }
                            }
                        }
                    }
                }
                else
                {
                    result = false;
                    mensaje = "El monto máximo de un préstamo de caja rápida no puede exceder de 2,000 dólares.";
                }
            }
            else
            {
                result = false;
                mensaje = "Para Realizar la consulta debe llenar todos los campos";
            }

            ViewBag.TipoPrestamo = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION");
            // The anonymous object's property names are the JSON keys the client reads; of the
            // loan actions, only this one also returns aportaciones.
            return new JsonResult
            {
                Data = new
                {
                    result,
                    mensaje,
                    ahorros,
                    cantPrestamos,
                    montoPrestamos,
                    cantPrestamosRes,
                    montoPrestamosRes,
                    derecho,
                    capacidad,
                    amortizacion,
                    interes,
                    total,
                    cuota,
                    cuotas,
                    prestamo,
                    diferencia,
                    aportaciones
                }
            };
        }

        /// <summary>
        /// Same checks and figures as Disponibilidad_Credito, but it writes a real PRESTAMO with
        /// its PRESTAMO_DETALLE rows, and only when capacity covers the installment. Here total is
        /// summed principal plus summed interest instead of summed installments, and a 1x1 request
        /// for a loan type other than 3 gets no message.
        /// </summary>
        [HttpPost]
        public JsonResult Aplicacion_Credito(DisponibilidadViewModel model)
        {
            bool result = false;
            string mensaje = "";
            double ahorros = 0d;
            double montoPrestamos = 0d;
            double montoPrestamosRes = 0d;
            double derecho = 0d;
            double capacidad = 0d;
            double cuota = 0d;
            double amortizacion = 0d;
            double interes = 0d;
            double total = 0d;
            double diferencia = 0d;
            int cantPrestamos = 0;
            int cantPrestamosRes = 0;
            int cuotas = 0;
            int prestamo = 0;
            DateTime fechaInicio = default(DateTime);
            DateTime fechaFin = default(DateTime);
            DataTable tabla = new DataTable();

            if (!string.IsNullOrEmpty(model.Socio.ToString()) && !string.IsNullOrEmpty(model.derecho) && !string.IsNullOrEmpty(model.TipoPrestamo.ToString()))
            {
                int antiguedad = ObtenerAntiguedad(model.Socio);
                decimal saldoAhorro = SolicitudLogic.Ahorros(model.Socio);
                decimal saldoAportaciones = SolicitudLogic.Aportaciones(model.Socio);
                decimal saldoPrestamos = SolicitudLogic.MontoPrestamo(model.Socio);
                decimal saldoPrestamosRes = SolicitudLogic.MontoPrestamoRes(model.Socio);
                int numeroPrestamos = SolicitudLogic.CantPrestamo(model.Socio);
                int numeroPrestamosRes = SolicitudLogic.CantPrestamoRes(model.Socio);
                double disponible = 0d;
                double capacidadPago = 0d;

                DateTime fechaPago = db.PERIODO.Where(p => p.ID == model.periodo && p.TIPO_PAGO == model.TipoPago).Select(p => p.FECHA_HASTA).FirstOrDefault();
                int? dias = db.TIPO_PAGO.Where(t => t.ID == model.TipoPago).Select(t => t.DIAS).FirstOrDefault();
                DateTime fechaPrimerPago = fechaPago.AddDays(Convert.ToDouble(dias));

                if (model.Monto_solicitado < 2000m)
                {
                    double factor = 0d;
                    bool califica = false;

                    if (model.derecho == "1x1")
                    {
                        if (model.TipoPrestamo == 3)
                        {
                            if (antiguedad >= 2 && antiguedad < 12)
                            {
                                factor = 1d;
                                califica = true;
                            }
                            else
                            {
                                result = false;
                                mensaje = "El socio no tiene la antiguedad suficiente para este prestamo";
                            }
                        }
                    }
                    else if (model.derecho == "1.5x1")
                    {
                        if (model.TipoPrestamo == 3)
                        {
                            if (antiguedad >= 12 && antiguedad < 36)
                            {
                                factor = 1.5;
                                califica = true;
                            }
                            else
                            {
                                result = false;
                                mensaje = "El socio no tiene la antiguedad suficiente para este préstamo";
                            }
                        }
                    }
                    else if (model.derecho == "2x1" && model.TipoPrestamo == 3)
                    {
                        if (antiguedad >= 36)
                        {
                            factor = 2d;
                            califica = true;
                        }
                        else
                        {
                            result = false;
                            mensaje = "El socio no tiene la antiguedad suficiente para este préstamo";
                        }
                    }

                    if (califica)
                    {
                        double limite = Convert.ToDouble(model.Salario) * 0.4;
                        // Deductions include contributions here, as in Disponibilidad_Credito;
                        // Aplicar_Credito leaves them out.
                        double deducciones = Convert.ToDouble(model.Cuota_Ahorro) + Convert.ToDouble(saldoPrestamos) + Convert.ToDouble(saldoAportaciones);
                        disponible = Convert.ToDouble(saldoAhorro) * factor;
                        capacidadPago = limite - deducciones;
                        tabla = TablaAmortizacion(model.TipoPago, model.Socio, model.TipoPrestamo, model.Monto_solicitado, model.plazo, fechaPrimerPago);

                        ResumenTabla resumen = ResumirTabla(tabla);
                        cuotas = resumen.Cuotas;
                        cuota = resumen.Cuota;
                        amortizacion = resumen.Amortizacion;
                        interes = resumen.Interes;
                        fechaInicio = resumen.FechaInicio;
                        fechaFin = resumen.FechaFin;
                        result = true;
                    }

                    derecho = disponible;
                    cantPrestamos = numeroPrestamos;
                    cantPrestamosRes = numeroPrestamosRes;
                    montoPrestamos = Convert.ToDouble(saldoPrestamos);
                    montoPrestamosRes = Convert.ToDouble(saldoPrestamosRes);
                    ahorros = Convert.ToDouble(saldoAhorro);
                    capacidad = capacidadPago;
                    // For 1000 at 2% over 3 installments this gives about 1040.26, which matches
                    // the three installments added up, apart from rounding.
                    total = amortizacion + interes;
                    if (capacidadPago < cuota)
                    {
                        diferencia = cuota - capacidadPago;
                    }

                    // A loan is stored only when the schedule has rows and diferencia is 0. With a
                    // shortfall the figures come back with result true, prestamo 0 and no message,
                    // since result was already set by the qualification.
                    if (tabla.Rows.Count > 0 && diferencia == 0d)
                    {
                        decimal tasa = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == model.TipoPrestamo && c.TIPO_PAGO == model.TipoPago).Select(c => c.INTERES).FirstOrDefault();
                        // CrearDetalle reads the same column positions as the draft mapping in
                        // Disponibilidad_Credito.
                        List<PRESTAMO_DETALLE> detalle = tabla.Rows.Cast<DataRow>().Select(row => CrearDetalle(row)).ToList();

                        using (QuadeVanEntities contexto = new QuadeVanEntities())
                        {
                            // RAZON is the posted razon_fiador followed by a fixed suffix;
                            // CAMBIO_FIADOR, REESTRUCTURACION and RETIRO are all N, and
                            // TIPO_DEDUCCION is taken from the form.
                            PRESTAMO nuevoPrestamo = new PRESTAMO
                            {
                                SOCIO = model.Socio,
                                TIPO_PRESTAMO = model.TipoPrestamo,
                                MONEDA = 1,
                                MONTO = model.Monto_solicitado,
                                PLAZO = model.plazo,
                                RAZON = model.razon_fiador + "-PRESTAMO POR CAJA RAPIDA",
                                REFERENCIA = 1,
                                ESTADO = 6,
                                FECHA_CREACION = DateTime.Now,
                                USUARIO_CREACION = User.Identity.GetUserName(),
                                FECHA_INICIO = fechaInicio,
                                FECHA_FIN = fechaFin,
                                FECHA_PAGO = fechaPago,
                                TASA_INTERES = tasa,
                                INTERES_PRINCIPAL = Convert.ToDecimal(interes),
                                TOTAL = Convert.ToDecimal(total),
                                DESEMBOLSO = "N",
                                TIPO_PAGO = model.TipoPago,
                                CAMBIO_FIADOR = "N",
                                REESTRUCTURACION = "N",
                                PERIODO = model.periodo,
                                TIPO_DEDUCCION = model.TIPO_DEDUCCION,
                                RETIRO = "N"
                            };

                            foreach (PRESTAMO_DETALLE item in detalle)
                            {
                                nuevoPrestamo.PRESTAMO_DETALLE.Add(item);
                            }

                            using (DbContextTransaction transaccion = contexto.Database.BeginTransaction())
                            {
                                try
                                {
                                    contexto.PRESTAMO.Add(nuevoPrestamo);
                                    try
                                    {
                                        contexto.SaveChanges();
                                    }
                                    catch (DbEntityValidationException ex)
                                    {
                                        // Validation failures are folded into a chain of
                                        // InvalidOperationException, one per DbValidationError,
                                        // each wrapping the previous one, so the outermost carries
                                        // the last error and the InnerException chain leads back
                                        // to the original exception. With no listed errors the
                                        // original is thrown as is. Neither is an EntityException,
                                        // so the catch below skips it and it leaves the action
                                        // with the transaction uncommitted.
                                        Exception error = ex;
                                        foreach (DbEntityValidationResult validacion in ex.EntityValidationErrors)
                                        {
                                            foreach (DbValidationError errorValidacion in validacion.ValidationErrors)
                                            {
                                                // Each text is the entity's ToString() and the
                                                // validation message joined by a colon.
                                                string texto = string.Format("{0}:{1}", validacion.Entry.Entity.ToString(), errorValidacion.ErrorMessage);
                                                error = new InvalidOperationException(texto, error);
                                            }
                                        }
                                        throw error;
                                    }
                                    // The ID is read before Commit and is only set because
                                    // SaveChanges succeeded.
                                    prestamo = nuevoPrestamo.ID;
                                    result = true;
                                    transaccion.Commit();
                                }
                                catch (EntityException ex)
                                {
                                    transaccion.Rollback();
                                    Console.WriteLine("Error occurred.");
                                    result = false;
                                    mensaje = "Error al insertar los datos" + ex.Message;
                                }
                            }
                        }
                    }
                }
                else
                {
                    result = false;
                    mensaje = "El monto máximo de un préstamo de caja rápida no puede exceder de 2,000 dólares.";
                }
            }
            else
            {
                result = false;
                mensaje = "Para Realizar la consulta debe llenar todos los campos";
            }

            ViewBag.TipoPrestamo = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION");
            return new JsonResult
            {
                Data = new
                {
                    result,
                    mensaje,
                    ahorros,
                    cantPrestamos,
                    montoPrestamos,
                    cantPrestamosRes,
                    montoPrestamosRes,
                    derecho,
                    capacidad,
                    amortizacion,
                    interes,
                    total,
                    cuota,
                    cuotas,
                    prestamo,
                    diferencia
                }
            };
        }

        /// <summary>
        /// Records a savings withdrawal as a one-installment loan of type 3 with RETIRO set to S.
        /// The posted derecho, term and deduction type are overwritten first, so the derecho test
        /// in the guard always passes and the schedule has at most one row. The factor is chosen
        /// from seniority rather than from a requested derecho, and the loan is saved whenever a
        /// row exists, whatever diferencia is.
        /// </summary>
        [HttpPost]
        public JsonResult Aplicacion_Retiro(DisponibilidadViewModel model)
        {
            // Set before the guard below, so an empty derecho from the client can never fail it.
            model.derecho = "1x1";
            model.plazo = 1;
            model.TIPO_DEDUCCION = 1;
            bool result = false;
            string mensaje = "";
            double ahorros = 0d;
            double montoPrestamos = 0d;
            double montoPrestamosRes = 0d;
            double derecho = 0d;
            double capacidad = 0d;
            double cuota = 0d;
            double amortizacion = 0d;
            double interes = 0d;
            double total = 0d;
            double diferencia = 0d;
            int cantPrestamos = 0;
            int cantPrestamosRes = 0;
            int cuotas = 0;
            int prestamo = 0;
            DateTime fechaInicio = default(DateTime);
            DateTime fechaFin = default(DateTime);
            DataTable tabla = new DataTable();

            if (!string.IsNullOrEmpty(model.Socio.ToString()) && !string.IsNullOrEmpty(model.derecho) && !string.IsNullOrEmpty(model.TipoPrestamo.ToString()))
            {
                int antiguedad = ObtenerAntiguedad(model.Socio);
                decimal saldoAhorro = SolicitudLogic.Ahorros(model.Socio);
                decimal saldoAportaciones = SolicitudLogic.Aportaciones(model.Socio);
                decimal saldoPrestamos = SolicitudLogic.MontoPrestamo(model.Socio);
                decimal saldoPrestamosRes = SolicitudLogic.MontoPrestamoRes(model.Socio);
                int numeroPrestamos = SolicitudLogic.CantPrestamo(model.Socio);
                int numeroPrestamosRes = SolicitudLogic.CantPrestamoRes(model.Socio);
                double disponible = 0d;
                double capacidadPago = 0d;

                DateTime fechaPago = db.PERIODO.Where(p => p.ID == model.periodo && p.TIPO_PAGO == model.TipoPago).Select(p => p.FECHA_HASTA).FirstOrDefault();
                int? dias = db.TIPO_PAGO.Where(t => t.ID == model.TipoPago).Select(t => t.DIAS).FirstOrDefault();
                DateTime fechaPrimerPago = fechaPago.AddDays(Convert.ToDouble(dias));

                if (model.Monto_solicitado < 2000m)
                {
                    if (model.TipoPrestamo == 3)
                    {
                        // Any seniority from 2 months up qualifies here; the nested branches only
                        // choose the factor, and the first of them repeats this lower bound.
                        if (antiguedad >= 2)
                        {
                            double limite = Convert.ToDouble(model.Salario) * 0.4;
                            double deducciones = Convert.ToDouble(model.Cuota_Ahorro) + Convert.ToDouble(saldoPrestamos) + Convert.ToDouble(saldoAportaciones);
                            double derechoCalculado = 0d;
                            // Example: 20 months with savings 800 gives 800 × 1.5 = 1200 as
                            // entitlement.
                            if (antiguedad >= 2 && antiguedad < 12)
                            {
                                derechoCalculado = Convert.ToDouble(saldoAhorro) * 1d;
                            }
                            else if (antiguedad >= 12 && antiguedad < 36)
                            {
                                derechoCalculado = Convert.ToDouble(saldoAhorro) * 1.5;
                            }
                            else if (antiguedad >= 36)
                            {
                                derechoCalculado = Convert.ToDouble(saldoAhorro) * 2d;
                            }
                            capacidadPago = limite - deducciones;
                            disponible = derechoCalculado;
                            // With plazo 1, cuota = Monto·tasa / (1 − 1/(1+tasa)) =
                            // Monto·(1+tasa): 500 at 2% gives one row with cuota 510, interest 10,
                            // principal 500 and a balance of about 0.
                            tabla = TablaAmortizacion(model.TipoPago, model.Socio, model.TipoPrestamo, model.Monto_solicitado, model.plazo, fechaPrimerPago);

                            ResumenTabla resumen = ResumirTabla(tabla);
                            cuotas = resumen.Cuotas;
                            cuota = resumen.Cuota;
                            amortizacion = resumen.Amortizacion;
                            interes = resumen.Interes;
                            fechaInicio = resumen.FechaInicio;
                            fechaFin = resumen.FechaFin;
                        }
                        else
                        {
                            result = false;
                            mensaje = "El socio no tiene la antiguedad suficiente para este prestamo";
                        }
                    }
                    else
                    {
                        result = false;
                        mensaje = "Solo prestamos de Caja Rapida aplican al 1x1";
                    }

                    derecho = disponible;
                    cantPrestamos = numeroPrestamos;
                    cantPrestamosRes = numeroPrestamosRes;
                    montoPrestamos = Convert.ToDouble(saldoPrestamos);
                    montoPrestamosRes = Convert.ToDouble(saldoPrestamosRes);
                    ahorros = Convert.ToDouble(saldoAhorro);
                    capacidad = capacidadPago;
                    total = amortizacion + interes;
                    if (capacidad < cuota)
                    {
                        diferencia = cuota - capacidad;
                    }

                    // result becomes true only after a successful save here, so a qualifying
                    // request with an empty schedule (rate 0) returns result false with no
                    // message.
                    if (tabla.Rows.Count > 0)
                    {
                        decimal tasa = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == model.TipoPrestamo && c.TIPO_PAGO == model.TipoPago).Select(c => c.INTERES).FirstOrDefault();
                        // The single row's balance after payment is forced to exactly 0, so no
                        // rounding residue is stored in the detail.
                        List<PRESTAMO_DETALLE> detalle = tabla.Rows.Cast<DataRow>().Select(row =>
                        {
                            PRESTAMO_DETALLE item = CrearDetalle(row);
                            item.SALDO_PRINCIPAL = 0m;
                            return item;
                        }).ToList();

                        using (QuadeVanEntities contexto = new QuadeVanEntities())
                        {
                            // RETIRO S marks the withdrawal, and TIPO_DEDUCCION is the 1 forced at
                            // the top of the action.
                            PRESTAMO nuevoPrestamo = new PRESTAMO
                            {
                                SOCIO = model.Socio,
                                TIPO_PRESTAMO = model.TipoPrestamo,
                                MONEDA = 1,
                                MONTO = model.Monto_solicitado,
                                PLAZO = model.plazo,
                                RAZON = "RETIRO DE AHORRO  POR CAJA RAPIDA",
                                REFERENCIA = 1,
                                ESTADO = 6,
                                FECHA_CREACION = DateTime.Now,
                                USUARIO_CREACION = User.Identity.GetUserName(),
                                FECHA_INICIO = fechaInicio,
                                FECHA_FIN = fechaFin,
                                FECHA_PAGO = fechaPago,
                                TASA_INTERES = tasa,
                                INTERES_PRINCIPAL = Convert.ToDecimal(interes),
                                TOTAL = Convert.ToDecimal(total),
                                DESEMBOLSO = "N",
                                CAMBIO_FIADOR = "N",
                                REESTRUCTURACION = "N",
                                TIPO_PAGO = model.TipoPago,
                                RETIRO = "S",
                                PERIODO = model.periodo,
                                TIPO_DEDUCCION = model.TIPO_DEDUCCION
                            };

                            foreach (PRESTAMO_DETALLE item in detalle)
                            {
                                nuevoPrestamo.PRESTAMO_DETALLE.Add(item);
                            }

                            using (DbContextTransaction transaccion = contexto.Database.BeginTransaction())
                            {
                                try
                                {
                                    contexto.PRESTAMO.Add(nuevoPrestamo);
                                    contexto.SaveChanges();
                                    prestamo = nuevoPrestamo.ID;
                                    result = true;
                                    transaccion.Commit();
                                }
                                catch (EntityException ex)
                                {
                                    transaccion.Rollback();
                                    Console.WriteLine("Error occurred.");
                                    result = false;
                                    mensaje = "Error al insertar los datos" + ex.Message;
                                }
                            }
                        }
                    }
                }
                else
                {
                    result = false;
                    mensaje = "El monto máximo de un préstamo de caja rápida no puede exceder de 2,000 dólares.";
                }
            }
            else
            {
                result = false;
                mensaje = "Para Realizar la retiro de ahorro debe llenar todos los campos";
            }

            ViewBag.TipoPrestamo = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION");
            return new JsonResult
            {
                Data = new
                {
                    result,
                    mensaje,
                    ahorros,
                    cantPrestamos,
                    montoPrestamos,
                    cantPrestamosRes,
                    montoPrestamosRes,
                    derecho,
                    capacidad,
                    amortizacion,
                    interes,
                    total,
                    cuota,
                    cuotas,
                    prestamo,
                    diferencia
                }
            };
        }

        /// <summary>
        /// Quotes a savings withdrawal without saving anything: the amount comes from the savings
        /// balance rather than from the form, and a one-row schedule supplies the installment and
        /// interest. The guard does not test derecho, prestamo is always 0 in the answer, and the
        /// loan balance is returned as saldoPrestamos.
        /// </summary>
        [HttpPost]
        public JsonResult Calcular_Retiro(DisponibilidadViewModel model)
        {
            model.plazo = 1;
            model.TIPO_DEDUCCION = 1;
            bool result = false;
            string mensaje = "";
            double ahorros = 0d;
            double montoPrestamos = 0d;
            double derecho = 0d;
            double cuota = 0d;
            double amortizacion = 0d;
            double interes = 0d;
            double total = 0d;
            decimal saldoPrestamos = 0m;
            int cantPrestamos = 0;
            int cuotas = 0;
            int prestamo = 0;
            DataTable tabla = new DataTable();

            if (!string.IsNullOrEmpty(model.Socio.ToString()) && !string.IsNullOrEmpty(model.TipoPrestamo.ToString()))
            {
                int antiguedad = ObtenerAntiguedad(model.Socio);
                decimal saldoAhorro = SolicitudLogic.Ahorros(model.Socio);
                decimal saldoAportaciones = SolicitudLogic.Aportaciones(model.Socio);
                saldoPrestamos = SolicitudLogic.MontoPrestamo(model.Socio);
                int numeroPrestamos = SolicitudLogic.CantPrestamo(model.Socio);
                double disponible = 0d;

                // Unlike the other actions, this one starts from the period's FECHA_DESDE, so the
                // single installment falls one payment interval after the period start.
                DateTime fechaPago = db.PERIODO.Where(p => p.ID == model.periodo && p.TIPO_PAGO == model.TipoPago).Select(p => p.FECHA_DESDE).FirstOrDefault();
                int? dias = db.TIPO_PAGO.Where(t => t.ID == model.TipoPago).Select(t => t.DIAS).FirstOrDefault();
                DateTime fechaPrimerPago = fechaPago.AddDays(Convert.ToDouble(dias));

                // The cap is applied to the posted amount, which is then replaced below, so the
                // amount quoted is not the one that was checked.
                if (model.Monto_solicitado < 2000m)
                {
                    decimal interesConfig = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == model.TipoPrestamo && c.TIPO_PAGO == model.TipoPago).Select(c => c.INTERES).FirstOrDefault();
                    decimal tasa = interesConfig / 100m;

                    // With no outstanding loan balance the base is 90% of savings, with any
                    // balance it is 25%; the commission is that base times the configured rate and
                    // is taken off. Example: savings 1000, no loans, rate 2: base 900, commission
                    // 18, amount 882.
                    if (saldoPrestamos == decimal.Zero)
                    {
                        model.Monto_solicitado = saldoAhorro * 0.9m;
                    }
                    else
                    {
                        model.Monto_solicitado = saldoAhorro * 0.25m;
                    }
                    decimal comision = model.Monto_solicitado * tasa;
                    model.Monto_solicitado = model.Monto_solicitado - comision;

                    if (model.TipoPrestamo == 3)
                    {
                        if (antiguedad >= 2)
                        {
                            double derechoCalculado = 0d;
                            if (antiguedad >= 2 && antiguedad < 12)
                            {
                                derechoCalculado = Convert.ToDouble(saldoAhorro) * 1d;
                            }
                            else if (antiguedad >= 12 && antiguedad < 36)
                            {
                                derechoCalculado = Convert.ToDouble(saldoAhorro) * 1.5;
                            }
                            else if (antiguedad >= 36)
                            {
                                derechoCalculado = Convert.ToDouble(saldoAhorro) * 2d;
                            }
                            disponible = derechoCalculado;
                            // The schedule charges interest on the reduced amount: 882 at 2% gives
                            // one installment of 899.64.
                            tabla = TablaAmortizacion(model.TipoPago, model.Socio, model.TipoPrestamo, model.Monto_solicitado, model.plazo, fechaPrimerPago);
                            // plazo is 1, so a non-empty table has exactly one row; with a rate of
                            // 0 the table is empty, all figures stay 0 and result is still set
                            // true.
                            if (tabla.Rows.Count == 1)
                            {
                                DataRow fila = tabla.Rows[0];
                                cuotas++;
                                cuota = Convert.ToDouble(fila["CUOTA"]);
                                amortizacion = Convert.ToDouble(fila["AMORTIZACION"]) + amortizacion;
                                interes = Convert.ToDouble(fila["INTERES"]) + interes;
                            }
                            result = true;
                        }
                        else
                        {
                            result = false;
                            mensaje = "El socio no tiene la antiguedad suficiente para este prestamo";
                        }
                    }
                    else
                    {
                        result = false;
                        mensaje = "Solo prestamos de Caja Rapida aplican al 1x1";
                    }

                    derecho = disponible;
                    cantPrestamos = numeroPrestamos;
                    montoPrestamos = Convert.ToDouble(saldoPrestamos);
                    ahorros = Convert.ToDouble(saldoAhorro);
                    // Principal plus interest of the single row, or 0 when there was none.
                    total = amortizacion + interes;
                }
                else
                {
                    result = false;
                    mensaje = "El monto máximo de un préstamo de caja rápida no puede exceder de 2,000 dólares.";
                }
            }
            else
            {
                result = false;
                mensaje = "Para Realizar la retiro de ahorro debe llenar todos los campos";
            }

            ViewBag.TipoPrestamo = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION");
            return new JsonResult
            {
                Data = new
                {
                    result,
                    mensaje,
                    ahorros,
                    cantPrestamos,
                    montoPrestamos,
                    derecho,
                    amortizacion,
                    interes,
                    total,
                    cuota,
                    cuotas,
                    prestamo,
                    saldoPrestamos
                }
            };
        }

        /// <summary>
        /// Another loan-writing variant with the same tiers and amount cap, but deductions leave
        /// out contributions, totals are summed in place instead of through ResumirTabla,
        /// diferencia measures the total owed against the savings entitlement instead of capacity,
        /// and the loan is saved whether or not diferencia is 0.
        /// </summary>
        [HttpPost]
        public JsonResult Aplicar_Credito(DisponibilidadViewModel model)
        {
            bool result = false;
            string mensaje = "";
            double ahorros = 0d;
            double montoPrestamos = 0d;
            double montoPrestamosRes = 0d;
            double derecho = 0d;
            double capacidad = 0d;
            double cuota = 0d;
            double amortizacion = 0d;
            double interes = 0d;
            double total = 0d;
            double diferencia = 0d;
            int cantPrestamos = 0;
            int cantPrestamosRes = 0;
            int cuotas = 0;
            int prestamo = 0;
            DateTime fechaInicio = default(DateTime);
            DateTime fechaFin = default(DateTime);
            DataTable tabla = new DataTable();

            if (!string.IsNullOrEmpty(model.Socio.ToString()) && !string.IsNullOrEmpty(model.derecho) && !string.IsNullOrEmpty(model.TipoPrestamo.ToString()))
            {
                int antiguedad = ObtenerAntiguedad(model.Socio);
                decimal saldoAhorro = SolicitudLogic.Ahorros(model.Socio);
                decimal saldoAportaciones = SolicitudLogic.Aportaciones(model.Socio);
                decimal saldoPrestamos = SolicitudLogic.MontoPrestamo(model.Socio);
                decimal saldoPrestamosRes = SolicitudLogic.MontoPrestamoRes(model.Socio);
                int numeroPrestamos = SolicitudLogic.CantPrestamo(model.Socio);
                int numeroPrestamosRes = SolicitudLogic.CantPrestamoRes(model.Socio);
                double disponible = 0d;
                double capacidadPago = 0d;

                DateTime fechaPago = db.PERIODO.Where(p => p.ID == model.periodo && p.TIPO_PAGO == model.TipoPago).Select(p => p.FECHA_HASTA).FirstOrDefault();
                int? dias = db.TIPO_PAGO.Where(t => t.ID == model.TipoPago).Select(t => t.DIAS).FirstOrDefault();
                DateTime fechaPrimerPago = fechaPago.AddDays(Convert.ToDouble(dias));

                if (model.Monto_solicitado < 2000m)
                {
                    double factor = 0d;
                    bool califica = false;

                    if (model.derecho == "1x1")
                    {
                        if (model.TipoPrestamo == 3)
                        {
                            if (antiguedad >= 2 && antiguedad < 12)
                            {
                                factor = 1d;
                                califica = true;
                            }
                            else
                            {
                                result = false;
                                mensaje = "El socio no tiene la antiguedad suficiente para este prestamo";
                            }
                        }
                    }
                    else if (model.derecho == "1.5x1")
                    {
                        if (model.TipoPrestamo == 3)
                        {
                            if (antiguedad >= 12 && antiguedad < 36)
                            {
                                factor = 1.5;
                                califica = true;
                            }
                            else
                            {
                                result = false;
                                mensaje = "El socio no tiene la antiguedad suficiente para este prestamo";
                            }
                        }
                    }
                    else if (model.derecho == "2x1" && model.TipoPrestamo == 3)
                    {
                        if (antiguedad >= 36)
                        {
                            factor = 2d;
                            califica = true;
                        }
                        else
                        {
                            result = false;
                            mensaje = "El socio no tiene la antiguedad suficiente para este prestamo";
                        }
                    }

                    if (califica)
                    {
                        double limite = Convert.ToDouble(model.Salario) * 0.4;
                        double deducciones = Convert.ToDouble(model.Cuota_Ahorro) + Convert.ToDouble(saldoPrestamos);
                        disponible = Convert.ToDouble(saldoAhorro) * factor;
                        capacidadPago = limite - deducciones;
                        tabla = TablaAmortizacion(model.TipoPago, model.Socio, model.TipoPrestamo, model.Monto_solicitado, model.plazo, fechaPrimerPago);
                        // cuota keeps the last row's value, and the two date tests are separate
                        // ifs, so a one-row table sets both FechaInicio and FechaFin from that
                        // row.
                        foreach (DataRow fila in tabla.Rows)
                        {
                            cuotas++;
                            cuota = Convert.ToDouble(fila["CUOTA"]);
                            amortizacion = Convert.ToDouble(fila["AMORTIZACION"]) + amortizacion;
                            interes = Convert.ToDouble(fila["INTERES"]) + interes;
                            if (cuotas == tabla.Rows.Count)
                            {
                                fechaFin = Convert.ToDateTime(fila["FECHA"]);
                            }
                            if (cuotas == 1)
                            {
                                fechaInicio = Convert.ToDateTime(fila["FECHA"]);
                            }
                        }
                    }

                    derecho = disponible;
                    cantPrestamos = numeroPrestamos;
                    cantPrestamosRes = numeroPrestamosRes;
                    montoPrestamos = Convert.ToDouble(saldoPrestamos);
                    montoPrestamosRes = Convert.ToDouble(saldoPrestamosRes);
                    ahorros = Convert.ToDouble(saldoAhorro);
                    capacidad = capacidadPago;
                    total = amortizacion + interes;
                    // Example: an entitlement of 900 against a total of 1040.26 gives diferencia
                    // 140.26.
                    if (derecho < total)
                    {
                        diferencia = total - derecho;
                    }

                    // Saved whenever the schedule has rows, even with a positive diferencia.
                    if (tabla.Rows.Count > 0)
                    {
                        decimal tasa = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == model.TipoPrestamo && c.TIPO_PAGO == model.TipoPago).Select(c => c.INTERES).FirstOrDefault();
                        List<PRESTAMO_DETALLE> detalle = tabla.Rows.Cast<DataRow>().Select(row => CrearDetalle(row)).ToList();

                        using (QuadeVanEntities contexto = new QuadeVanEntities())
                        {
                            PRESTAMO nuevoPrestamo = new PRESTAMO
                            {
                                SOCIO = model.Socio,
                                TIPO_PRESTAMO = model.TipoPrestamo,
                                MONEDA = 1,
                                MONTO = model.Monto_solicitado,
                                PLAZO = model.plazo,
                                RAZON = "Caja Rapida",
                                REFERENCIA = 1,
                                ESTADO = 6,
                                FECHA_CREACION = DateTime.Now,
                                USUARIO_CREACION = User.Identity.GetUserName(),
                                FECHA_INICIO = fechaInicio,
                                FECHA_FIN = fechaFin,
                                FECHA_PAGO = fechaPago,
                                TASA_INTERES = tasa,
                                INTERES_PRINCIPAL = Convert.ToDecimal(interes),
                                TOTAL = Convert.ToDecimal(total),
                                DESEMBOLSO = "N",
                                TIPO_PAGO = model.TipoPago,
                                PERIODO = model.periodo,
                                RETIRO = "N"
                            };

                            foreach (PRESTAMO_DETALLE item in detalle)
                            {
                                nuevoPrestamo.PRESTAMO_DETALLE.Add(item);
                            }

                            using (DbContextTransaction transaccion = contexto.Database.BeginTransaction())
                            {
                                try
                                {
                                    contexto.PRESTAMO.Add(nuevoPrestamo);
                                    contexto.SaveChanges();
                                    prestamo = nuevoPrestamo.ID;
                                    result = true;
                                    transaccion.Commit();
                                }
                                catch (Exception ex)
                                {
                                    // Every exception type is caught here, so any failed save
                                    // returns result false with its message.
                                    transaccion.Rollback();
                                    Console.WriteLine("Error occurred.");
                                    result = false;
                                    mensaje = "Error al insertar los datos" + ex.Message;
                                }
                            }
                        }
                    }
                }
                else
                {
                    result = false;
                    mensaje = "El monto máximo de un préstamo de caja rápida no puede exceder de 2,000 dólares.";
                }
            }
            else
            {
                result = false;
                mensaje = "Para Realizar la consulta debe llenar todos los campos";
            }

            ViewBag.TipoPrestamo = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION");
            return new JsonResult
            {
                Data = new
                {
                    result,
                    mensaje,
                    ahorros,
                    cantPrestamos,
                    montoPrestamos,
                    cantPrestamosRes,
                    montoPrestamosRes,
                    derecho,
                    capacidad,
                    amortizacion,
                    interes,
                    total,
                    cuota,
                    cuotas,
                    prestamo,
                    diferencia
                }
            };
        }

        /// <summary>
        /// Creates and immediately disburses a type 3 loan for the given member, amount and number
        /// of installments, starting from a period given as NUMERO/YEAR text. It builds its own
        /// schedule using the member's stored payment type, saves the loan with DESEMBOLSO S, and
        /// once that has an ID it adds a DESEMBOLSO record in a second context; result is true only
        /// after both saves.
        /// </summary>
        [HttpPost]
        public JsonResult Calcular_MembresiaPricesmart(int Socio, int Cuota, decimal Monto, string Razon, string Periodo)
        {
            bool result = false;
            string mensaje = "";
            string razon = "Préstamo para gestionar membresía de pricesmart. " + Razon;
            int prestamo = 0;
            DataTable tabla = CrearTablaAmortizacion();
            DateTime fechaCuota = default(DateTime);
            DateTime fechaPrimerPago = default(DateTime);
            DateTime fechaFin = default(DateTime);

            // Socio, Cuota and Monto are value types whose string form is never empty, so only an
            // empty Periodo is refused here; Razon may be empty.
            if (string.IsNullOrEmpty(Socio.ToString()) || string.IsNullOrEmpty(Cuota.ToString()) || string.IsNullOrEmpty(Monto.ToString()) || string.IsNullOrEmpty(Periodo))
            {
                result = false;
                mensaje = "Solo la razón del préstamo puede ir Vacía";
            }
            else if (Cuota <= 0)
            {
                result = false;
                mensaje = "Los numeros de cuota no puede ser menor o igual a cero";
            }
            else
            {
                // The member's stored TIPO_PAGO, not a posted one, selects the periods, the rate
                // and the payment interval.
                PERSONA dato_socio = db.PERSONA.Where(p => p.ID == Socio).FirstOrDefault();
                // Periods of that payment type are loaded and matched in memory by their
                // NUMERO/YEAR text, the same text GetPeriodos shows, and the matched ID is a
                // string. No match leads to the 'El periodo no existe' branch.
                var periodos = db.PERIODO
                    .Where(p => p.TIPO_PAGO == dato_socio.TIPO_PAGO)
                    .Select(p => new { Periodo = p.NUMERO + "/" + p.YEAR, ID = p.ID })
                    .ToList();
                // If two periods share the same text, the first one in the loaded list is used.
                string PeriodoInicio = periodos.Where(p => p.Periodo == Periodo).Select(p => p.ID).FirstOrDefault();

                if (!string.IsNullOrEmpty(PeriodoInicio))
                {
                    decimal interes = db.PRESTAMO_CONFIG.Where(c => c.TIPO_PRESTAMO == 3 && c.TIPO_PAGO == dato_socio.TIPO_PAGO).Select(c => c.INTERES).FirstOrDefault();
                    // fechaDesde is the start of the chosen period; it is stored as FECHA_PAGO and
                    // the first installment falls one interval after it.
                    DateTime fechaDesde = db.PERIODO.Where(a => a.ID == PeriodoInicio && a.TIPO_PAGO == dato_socio.TIPO_PAGO).Select(a => a.FECHA_DESDE).FirstOrDefault();

                    double tasa = Convert.ToDouble(interes) / 100d;
                    double saldo = Convert.ToDouble(Monto);
                    // Same level-payment formula as TablaAmortizacion, with Cuota as the number of
                    // installments.
                    double factor = 1d - Math.Pow(1d + tasa, -Cuota);
                    double totalInteres = 0d;

                    for (int numero = 1; numero <= Cuota; numero++)
                    {
                        double interesCuota = saldo * tasa;
                        double cuota = Math.Round(Convert.ToDouble(Monto) * tasa / factor, 4);
                        double amortizacion = cuota - interesCuota;
                        saldo = saldo - amortizacion;
                        // Interest is added before the principal test, so a skipped row's interest
                        // still counts toward INTERES_PRINCIPAL and TOTAL.
                        totalInteres += interesCuota;

                        if (amortizacion > 0d)
                        {
                            // Queried for each kept row; a null or missing DIAS gives an interval
                            // of 0.
                            int? dias = db.TIPO_PAGO.Where(d => d.ID == dato_socio.TIPO_PAGO).Select(d => d.DIAS).FirstOrDefault();
                            if (numero == 1)
                            {
                                // Row 1 falls one interval after the period start, e.g. start plus
                                // 15 days for a 15-day type, with later rows 15 days apart; with a
                                // single installment this row also gives the end date.
                                fechaPrimerPago = fechaDesde.AddDays(Convert.ToDouble(dias));
                                AgregarFila(tabla, fechaPrimerPago, saldo, cuota, numero, interesCuota, amortizacion);
                                if (numero == Cuota)
                                {
                                    fechaFin = fechaPrimerPago;
                                }
                            }
                            else
                            {
                                if (fechaCuota.Year != 1)
                                {
                                    fechaCuota = fechaCuota.AddDays(Convert.ToDouble(dias));
                                }
                                else
                                {
                                    fechaCuota = fechaPrimerPago.AddDays(Convert.ToDouble(dias));
                                }
                                AgregarFila(tabla, fechaCuota, saldo, cuota, numero, interesCuota, amortizacion);
                                // fechaFin is the date of the last installment. For a skipped last
                                // row it stays default(DateTime).
                                if (numero == Cuota)
                                {
                                    fechaFin = fechaCuota;
                                }
                            }
                        }
                    }

                    // An empty schedule (rate 0) skips both saves and returns result false with no
                    // message.
                    if (tabla.Rows.Count > 0)
                    {
                        List<PRESTAMO_DETALLE> detalle = tabla.Rows.Cast<DataRow>().Select(row => CrearDetalle(row)).ToList();

                        using (QuadeVanEntities contexto = new QuadeVanEntities())
                        {
                            // TOTAL is principal plus summed interest, e.g. 1000 + 40.264 for 1000
                            // at 2% over 3. DESEMBOLSO is S from the start, deduction type 1, and
                            // FECHA_INICIO and FECHA_FIN are the first and last installment dates.
                            PRESTAMO nuevoPrestamo = new PRESTAMO
                            {
                                SOCIO = Socio,
                                TIPO_PRESTAMO = 3,
                                MONEDA = 1,
                                MONTO = Monto,
                                PLAZO = Cuota,
                                RAZON = razon,
                                REFERENCIA = 1,
                                ESTADO = 6,
                                FECHA_CREACION = DateTime.Now,
                                USUARIO_CREACION = User.Identity.GetUserName(),
                                FECHA_INICIO = fechaPrimerPago,
                                FECHA_FIN = fechaFin,
                                FECHA_PAGO = fechaDesde,
                                TASA_INTERES = interes,
                                INTERES_PRINCIPAL = Convert.ToDecimal(totalInteres),
                                TOTAL = Monto + Convert.ToDecimal(totalInteres),
                                DESEMBOLSO = "S",
                                TIPO_PAGO = dato_socio.TIPO_PAGO,
                                PERIODO = PeriodoInicio,
                                TIPO_DEDUCCION = 1,
                                CAMBIO_FIADOR = "N",
                                REESTRUCTURACION = "N",
                                RETIRO = "N"
                            };

                            foreach (PRESTAMO_DETALLE item in detalle)
                            {
                                nuevoPrestamo.PRESTAMO_DETALLE.Add(item);
                            }

                            using (DbContextTransaction transaccion = contexto.Database.BeginTransaction())
                            {
                                try
                                {
                                    contexto.PRESTAMO.Add(nuevoPrestamo);
                                    contexto.SaveChanges();
                                    // The ID is read after Commit; when the save fails prestamo
                                    // stays 0 and result false, with the error text in mensaje.
                                    transaccion.Commit();
                                    prestamo = nuevoPrestamo.ID;
                                }
                                catch (Exception ex)
                                {
                                    transaccion.Rollback();
                                    Console.WriteLine("Error occurred.");
                                    result = false;
                                    mensaje = "Error al insertar los datos" + ex.Message;
                                }
                            }
                        }

                        // The disbursement is saved in its own context and with no transaction, only
                        // when the loan was saved.
                        if (prestamo > 0)
                        using (QuadeVanEntities contexto = new QuadeVanEntities())
                        {
                            // Ties the disbursement to the new loan's ID, with the current user as
                            // both creator and disburser; result becomes true only once this save
                            // returns.
                            DESEMBOLSO desembolso = new DESEMBOLSO
                            {
                                FECHA_DESEMBOLSO = DateTime.Now,
                                FECHA_CREACION = DateTime.Now,
                                USUARIO_CREACION = User.Identity.GetUserName(),
                                USUARIO_DESEMBOLSO = User.Identity.GetUserName(),
                                OBSERVACION = "Desembolso automatico, por membresia de pricesmart",
                                PRESTAMO = prestamo
                            };
                            contexto.DESEMBOLSO.Add(desembolso);
                            contexto.SaveChanges();
                            result = true;
                        }
                    }
                }
                else
                {
                    result = false;
                    mensaje = "El periodo no existe";
                }
            }

            // prestamo is the new loan's ID, or 0 when nothing was saved.
            return new JsonResult { Data = new { result, mensaje, prestamo } };
        }

        /// <summary>
        /// Looks up an active member, FECHA_BAJA null, by id and returns the employee number and
        /// name; a former member is answered as not existing. The empty-string guard never fails
        /// for an int, so every call runs the lookup.
        /// </summary>
        [HttpPost]
        public ActionResult GetDatoSocio(int Socio)
        {
            bool result = false;
            string mensaje = "";
            string empleado = "";
            string nombre = "";

            if (!string.IsNullOrEmpty(Socio.ToString()))
            {
                PERSONA persona = db.PERSONA.Where(p => p.ID == Socio && p.FECHA_BAJA == null).FirstOrDefault();
                if (persona != null)
                {
                    result = true;
                    empleado = persona.NO_EMPLEADO;
                    nombre = persona.NOMBRES;
                }
                else
                {
                    mensaje = "El numero de socio No existe";
                    result = false;
                }
            }

            return new JsonResult { Data = new { result, mensaje, empleado, nombre } };
        }

        /// <summary>
        /// Sets the report's first parameter to NoPrestamo and hides it from the viewer. A null
        /// NoPrestamo has an empty string form, so the heading falls back to the no-loan text;
        /// otherwise it shows the number.
        /// </summary>
        public ActionResult FormatoAmortizacionSimular(int? NoPrestamo)
        {
            rptAmortizacionSimular reporte = new rptAmortizacionSimular();
            reporte.Parameters[0].Value = NoPrestamo;
            reporte.Parameters[0].Visible = false;
            if (!string.IsNullOrEmpty(NoPrestamo.ToString()))
            {
                ViewBag.DatosPrestamo = "Número de Analisis: " + NoPrestamo;
            }
            else
            {
                ViewBag.DatosPrestamo = "No hay prestamo";
            }
            return View(reporte);
        }

        /// <summary>
        /// Returns the deduction detail report with no parameters set in this action.
        /// </summary>
        public ActionResult rptDetalleDeduccionesCajaRapida()
        {
            rptDetalle_Deduccion_CajaFechas reporte = new rptDetalle_Deduccion_CajaFechas();
            return View(reporte);
        }

        /// <summary>
        /// Passes the voucher number as the report's first parameter and hides it; a null
        /// comprobante is passed on as null.
        /// </summary>
        public ActionResult FormatComprobanteCaja1(int? comprobante)
        {
            rptComprobanteCajaRapida1 reporte = new rptComprobanteCajaRapida1();
            reporte.Parameters[0].Value = comprobante;
            reporte.Parameters[0].Visible = false;
            return View(reporte);
        }

        /// <summary>
        /// Same as FormatComprobanteCaja1, for the second voucher report.
        /// </summary>
        public ActionResult FormarComprobanteCajaRapida2(int? comprobante)
        {
            rptComprobanteCajaRapida2 reporte = new rptComprobanteCajaRapida2();
            reporte.Parameters[0].Value = comprobante;
            reporte.Parameters[0].Visible = false;
            return View(reporte);
        }

        /// <summary>
        /// CAJA has a two-part key; Find expects key values in the entity's key order, and this
        /// call passes id then consecutivo. A missing part gives 400 and an unknown pair 404.
        /// </summary>
        public ActionResult Details(string id, string consecutivo)
        {
            if (id == null || consecutivo == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            CAJA cAJA = db.CAJA.Find(id, consecutivo);
            if (cAJA == null)
            {
                return HttpNotFound();
            }
            return View(cAJA);
        }

        /// <summary>
        /// Fills the four dropdowns the create form needs; members are listed by employee number
        /// rather than name.
        /// </summary>
        public ActionResult Create()
        {
            ViewBag.PARENTESCO = new SelectList(db.PARENTESCO, "ID", "DESCRIPCION");
            ViewBag.FONDO = new SelectList(db.TIPO_FONDO, "ID", "DESCRIPCION");
            ViewBag.TRANSACCION = new SelectList(db.TRANSACCION_CAJA, "ID_TRANSACCION_CAJA", "DESCRIPCION");
            ViewBag.SOCIO = new SelectList(db.PERSONA, "ID", "NO_EMPLEADO");
            return View();
        }

        /// <summary>
        /// Bind limits model binding to the listed CAJA columns. A valid model is added and saved
        /// through the shared context; otherwise the dropdowns are rebuilt with the posted values
        /// selected and the form is shown again.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "ID,CONSECUTIVO,TIPO,TRANSACCION,FONDO,TIPO_CAMBIO,SOCIO,CORDOBA,DOLAR,NUMERO_DEPOSITO,FECHA_DEPOSITO,FECHA_RECEPCION,FECHA_TRANSACCION,CONCEPTO,ANULADA,USUARIO_ANULACION,FECHA_ANULACION,USUARIO_CREACION,FECHA_CREACION,USUARIO_MODIFICACION,FECHA_MODIFICACION,NOMBRE_FALLECIDO,PARENTESCO,FECHA_OCURRENCIA")] CAJA cAJA)
        {
            if (ModelState.IsValid)
            {
                db.CAJA.Add(cAJA);
                db.SaveChanges();
                return RedirectToAction("Index");
            }

            ViewBag.PARENTESCO = new SelectList(db.PARENTESCO, "ID", "DESCRIPCION", cAJA.PARENTESCO);
            ViewBag.FONDO = new SelectList(db.TIPO_FONDO, "ID", "DESCRIPCION", cAJA.FONDO);
            ViewBag.TRANSACCION = new SelectList(db.TRANSACCION_CAJA, "ID_TRANSACCION_CAJA", "DESCRIPCION", cAJA.TRANSACCION);
            ViewBag.SOCIO = new SelectList(db.PERSONA, "ID", "NO_EMPLEADO", cAJA.SOCIO);
            return View(cAJA);
        }

        /// <summary>
        /// Same key order and 400/404 rules as Details before the edit form is filled.
        /// </summary>
        public ActionResult Edit(string id, string consecutivo)
        {
            if (id == null || consecutivo == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            CAJA cAJA = db.CAJA.Find(id, consecutivo);
            if (cAJA == null)
            {
                return HttpNotFound();
            }
            ViewBag.FONDO = new SelectList(db.TIPO_FONDO, "ID", "DESCRIPCION", cAJA.FONDO);
            ViewBag.TRANSACCION = new SelectList(db.TRANSACCION_CAJA, "ID_TRANSACCION_CAJA", "DESCRIPCION", cAJA.TRANSACCION);
            ViewBag.SOCIO = new SelectList(db.PERSONA, "ID", "NO_EMPLEADO", cAJA.SOCIO);
            return View(cAJA);
        }

        /// <summary>
        /// Marking the bound entity Modified makes SaveChanges write every mapped column from the
        /// posted object, so a column absent from the form is written with whatever value binding
        /// left on it.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "ID,CONSECUTIVO,TIPO,TRANSACCION,FONDO,TIPO_CAMBIO,SOCIO,CORDOBA,DOLAR,NUMERO_DEPOSITO,FECHA_DEPOSITO,FECHA_RECEPCION,FECHA_TRANSACCION,CONCEPTO,ANULADA,USUARIO_ANULACION,FECHA_ANULACION,USUARIO_CREACION,FECHA_CREACION,USUARIO_MODIFICACION,FECHA_MODIFICACION,NOMBRE_FALLECIDO,PARENTESCO,FECHA_OCURRENCIA")] CAJA cAJA)
        {
            if (ModelState.IsValid)
            {
                db.Entry(cAJA).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.FONDO = new SelectList(db.TIPO_FONDO, "ID", "DESCRIPCION", cAJA.FONDO);
            ViewBag.TRANSACCION = new SelectList(db.TRANSACCION_CAJA, "ID_TRANSACCION_CAJA", "DESCRIPCION", cAJA.TRANSACCION);
            ViewBag.SOCIO = new SelectList(db.PERSONA, "ID", "NO_EMPLEADO", cAJA.SOCIO);
            return View(cAJA);
        }

        /// <summary>
        /// Confirmation page, with the same key order and 400/404 rules as Details.
        /// </summary>
        public ActionResult Delete(string id, string consecutivo)
        {
            if (id == null || consecutivo == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            CAJA cAJA = db.CAJA.Find(id, consecutivo);
            if (cAJA == null)
            {
                return HttpNotFound();
            }
            return View(cAJA);
        }

        /// <summary>
        /// ActionName maps this POST to the Delete route, since it cannot share Delete's C#
        /// signature of two strings; the form must carry the antiforgery token.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(string id, string consecutivo)
        {
            CAJA cAJA = db.CAJA.Find(id, consecutivo);
            db.CAJA.Remove(cAJA);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Releases the shared context when MVC disposes the controller; the contexts opened in the
        /// loan actions are released by their own using blocks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Months from FECHA_INGRESO to now, computed by the database through
        /// DbFunctions.DiffMonths; the nullable result is turned into an int by parsing its string
        /// form.
        /// </summary>
        private int ObtenerAntiguedad(int socio)
        {
            var dato = db.PERSONA
                .Where(x => x.ID == socio)
                .Select(s => new { Antiguedad = DbFunctions.DiffMonths(s.FECHA_INGRESO, DateTime.Now) })
                .FirstOrDefault();
            return int.Parse(dato.Antiguedad.ToString());
        }

        /// <summary>
        /// Defines the schedule layout of 11 columns. Positions 1 to 10 are read by index in
        /// CrearDetalle and in the draft mapping, while AgregarFila and the summaries use column
        /// names, so adding or reordering columns must keep those positions in step.
        /// </summary>
        private static DataTable CrearTablaAmortizacion()
        {
            DataTable tabla = new DataTable();
            tabla.Columns.Add("PRESTAMO", typeof(int));
            tabla.Columns.Add("FECHA", typeof(DateTime));
            tabla.Columns.Add("SALDO_PRINCIPAL", typeof(decimal));
            tabla.Columns.Add("CUOTA", typeof(decimal));
            tabla.Columns.Add("CANT_CUOTA", typeof(int));
            tabla.Columns.Add("INTERES", typeof(decimal));
            tabla.Columns.Add("AMORTIZACION", typeof(decimal));
            tabla.Columns.Add("FECHA_CREACION", typeof(DateTime));
            tabla.Columns.Add("USUARIO_CREACION", typeof(string));
            tabla.Columns.Add("PAGADA", typeof(string));
            tabla.Columns.Add("APLICA_INTERES", typeof(bool));
            return tabla;
        }

        /// <summary>
        /// Appends one installment, converting the double amounts to decimals. PRESTAMO is 0 and is
        /// never read back, since detail rows reach their loan through its collection; PAGADA
        /// starts as N and APLICA_INTERES as true. Creation time and user come from the current
        /// request, so this has to run inside an action.
        /// </summary>
        private void AgregarFila(DataTable tabla, DateTime fecha, double saldo, double cuota, int numeroCuota, double interes, double amortizacion)
        {
            DataRow fila = tabla.NewRow();
            fila["PRESTAMO"] = 0;
            fila["FECHA"] = fecha;
            fila["SALDO_PRINCIPAL"] = Convert.ToDecimal(saldo);
            fila["CUOTA"] = Convert.ToDecimal(cuota);
            fila["CANT_CUOTA"] = numeroCuota;
            fila["INTERES"] = Convert.ToDecimal(interes);
            fila["AMORTIZACION"] = Convert.ToDecimal(amortizacion);
            fila["FECHA_CREACION"] = DateTime.Now;
            fila["USUARIO_CREACION"] = User.Identity.GetUserName();
            fila["PAGADA"] = "N";
            fila["APLICA_INTERES"] = true;
            tabla.Rows.Add(fila);
        }

        /// <summary>
        /// Maps one schedule row to a PRESTAMO_DETALLE by column position, skipping position 0; the
        /// loan reference is set when the detail is added to its loan's collection.
        /// </summary>
        private static PRESTAMO_DETALLE CrearDetalle(DataRow row)
        {
            return new PRESTAMO_DETALLE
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
            };
        }

        /// <summary>
        /// Cuotas counts rows, Cuota keeps the last row's installment, Amortizacion, Interes and
        /// SumaCuotas are running sums, and FechaInicio and FechaFin come from the first and last
        /// rows; three rows of 346.7547 give SumaCuotas 1040.2641. The one-row branch is needed
        /// because in the loop a single row meets the last-row test first and the else-if would
        /// leave FechaInicio unset. An empty table returns zeros and default dates.
        /// </summary>
        private static ResumenTabla ResumirTabla(DataTable tabla)
        {
            ResumenTabla resumen = new ResumenTabla();
            if (tabla.Rows.Count == 1)
            {
                DataRow fila = tabla.Rows[0];
                resumen.Cuotas++;
                resumen.Cuota = Convert.ToDouble(fila["CUOTA"]);
                resumen.Amortizacion = Convert.ToDouble(fila["AMORTIZACION"]) + resumen.Amortizacion;
                resumen.Interes = Convert.ToDouble(fila["INTERES"]) + resumen.Interes;
                resumen.SumaCuotas += resumen.Cuota;
                resumen.FechaFin = Convert.ToDateTime(fila["FECHA"]);
                resumen.FechaInicio = Convert.ToDateTime(fila["FECHA"]);
            }
            else
            {
                foreach (DataRow fila in tabla.Rows)
                {
                    resumen.Cuotas++;
                    resumen.Cuota = Convert.ToDouble(fila["CUOTA"]);
                    resumen.Amortizacion = Convert.ToDouble(fila["AMORTIZACION"]) + resumen.Amortizacion;
                    resumen.Interes = Convert.ToDouble(fila["INTERES"]) + resumen.Interes;
                    resumen.SumaCuotas += resumen.Cuota;
                    if (resumen.Cuotas == tabla.Rows.Count)
                    {
                        resumen.FechaFin = Convert.ToDateTime(fila["FECHA"]);
                    }
                    else if (resumen.Cuotas == 1)
                    {
                        resumen.FechaInicio = Convert.ToDateTime(fila["FECHA"]);
                    }
                }
            }
            return resumen;
        }

        /// <summary>
        /// Holder for ResumirTabla's results; fields start at zero and default(DateTime), which is
        /// what callers get for an empty schedule.
        /// </summary>
        private sealed class ResumenTabla
        {
            public int Cuotas;
            public double Cuota;
            public double Amortizacion;
            public double Interes;
            public double SumaCuotas;
            public DateTime FechaInicio;
            public DateTime FechaFin;
        }
    }
}
