/*
 * Formalizes a loan from posted form data and serves its report and edit pages. The formalization
 * checks that a loan configuration exists for the loan type and payment type, and reads the
 * configuration's rate and installments per year. It builds an annuity amortization schedule in an
 * in-memory DataTable, maps the rows to PRESTAMO_DETALLE entities, and saves them with a new
 * PRESTAMO header in one transaction, returning the new ID as JSON. Reads go through the
 * controller's shared db context, while the insert uses its own context.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Models;
using Microsoft.AspNet.Identity;
using QuadeVan.Models.ViewModels;
using QuadeVan.Reports.Formalizar;

namespace QuadeVan.Controllers
{
    public partial class PrestamosController : Controller
    {

        #region Operaciones
        [HttpPost]
        public JsonResult Formalizacion(FormalizacionViewModel formalizacion)
        {
            bool success = false;
            string message = "";
            int prestamo = 0;
            double interesGeneradoT = 0;
            // Holds the annuity divisor 1 - (1 + r)^-n once it is computed; the 1 is only a
            // starting value.
            double tasa = 1;
            #region Creacion de tabla para amortización

            // Staging table for the schedule. The column order matters because the entity mapping
            // below reads the rows by position 1 to 10 and skips PRESTAMO at position 0.
            DataTable Tabla = new DataTable();

            DataColumn prestamoColumn = Tabla.Columns.Add("PRESTAMO", typeof(int));
            DataColumn fechaPagarColumn = Tabla.Columns.Add("FECHA", typeof(DateTime));
            DataColumn saldoPrincipalColumn = Tabla.Columns.Add("SALDO_PRINCIPAL", typeof(decimal));
            DataColumn cuotaColumn = Tabla.Columns.Add("CUOTA", typeof(decimal));
            DataColumn cantCuotaColumn = Tabla.Columns.Add("CANT_CUOTA", typeof(int));
            DataColumn interesColumn = Tabla.Columns.Add("INTERES", typeof(decimal));
            DataColumn amortizacionColumn = Tabla.Columns.Add("AMORTIZACION", typeof(decimal));
            DataColumn fechaCreacionColumn = Tabla.Columns.Add("FECHA_CREACION", typeof(DateTime));
            DataColumn usuarioCreacionColumn = Tabla.Columns.Add("USUARIO_CREACION", typeof(string));
            DataColumn pagadaColumn = Tabla.Columns.Add("PAGADA", typeof(string));
            DataColumn aplicaInteresColumn = Tabla.Columns.Add("APLICA_INTERES", typeof(bool));

            // Default DateTime values (year 1) act as "not set yet" markers; the date logic in the
            // loop tests for year 1.
            DateTime fechaPrimeraCuota = new DateTime();
            DateTime fechaUltimaCuota = new DateTime();
            DateTime fechaPago = new DateTime();
            #endregion End Region
            if (ModelState.IsValid)
            {
                // COMPROBACIÓN DE QUE EL TIPO DE PRESTAMO SI SÉ PUEDA FORMALIZAR SEGÚN LAS CONFIGURACIONES INGRESADAS.

                int valExiste = db.PRESTAMO_CONFIG
                    .Where(c => c.TIPO_PRESTAMO == formalizacion.TIPO_PRESTAMO && c.TIPO_PAGO.ToString() == formalizacion.TIPO_PAGO)
                    .Select(c => c.ID).Count();
                if (valExiste > 0)
                {
                    #region Obtener configuración prestamo

                    // These four reads repeat the existence check's filter, so each takes its
                    // value from the first matching configuration row.
                    decimal interes = db.PRESTAMO_CONFIG
                    .Where(c => c.TIPO_PRESTAMO == formalizacion.TIPO_PRESTAMO && c.TIPO_PAGO.ToString() == formalizacion.TIPO_PAGO)
                    .Select(c => c.INTERES).FirstOrDefault();

                    decimal plazoMin = db.PRESTAMO_CONFIG
                        .Where(c => c.TIPO_PRESTAMO == formalizacion.TIPO_PRESTAMO && c.TIPO_PAGO.ToString() == formalizacion.TIPO_PAGO)
                        .Select(c => c.PLAZO_MINIMO).FirstOrDefault();

                    decimal plazoMax = db.PRESTAMO_CONFIG
                        .Where(c => c.TIPO_PRESTAMO == formalizacion.TIPO_PRESTAMO && c.TIPO_PAGO.ToString() == formalizacion.TIPO_PAGO)
                        .Select(c => c.PLAZO_MAXIMO).FirstOrDefault();

                    int cuotasPorAnio = db.PRESTAMO_CONFIG
                        .Where(c => c.TIPO_PRESTAMO == formalizacion.TIPO_PRESTAMO && c.TIPO_PAGO.ToString() == formalizacion.TIPO_PAGO)
                        .Select(c => c.CUOTA_X_YEAR).FirstOrDefault();

                    #endregion

                    #region Generación de la tabla de amortización
                    
                    double saldoPrestamo = 0;
                    double saldoPrincipal = 0;
                    double amortizacion = 0;
                    double cantAnio = 0;
                    int contador = 0;

                    // PLAZO is treated as months. For example, PLAZO 5 with 26 installments per
                    // year gives 26 * 5 / 12 = 10.83, which rounds to 11 payments.
                    cantAnio = Convert.ToDouble(formalizacion.PLAZO) / 12;
                    // Negated so that Math.Pow below gives (1 + r)^-n directly.
                    double NumeroPagos = -Math.Round(Convert.ToDouble(cuotasPorAnio) * cantAnio, MidpointRounding.AwayFromZero);
                    double NumeroPagosPositivos = Math.Round(Convert.ToDouble(cuotasPorAnio) * cantAnio, MidpointRounding.AwayFromZero);
                    // The configured percentage is applied as the rate for each installment; it is
                    // not divided by the installments per year.
                    double TasaTotal = Convert.ToDouble(interes) / 100;
                    saldoPrestamo = Convert.ToDouble(formalizacion.MONTO);

                    var intCalculo = (1 + TasaTotal);

                    var interesAentero = Math.Pow(intCalculo, NumeroPagos);
                    
                    // Worked example: MONTO 1000, interes 1 and 12 payments give tasa = 1 -
                    // 1.01^-12 ≈ 0.11255, so each installment is 10 / 0.11255 ≈ 88.8488.
                    tasa = 1 - interesAentero;

                    // If no period matches, fechaPaga stays at the default DateTime and all
                    // schedule dates are counted from year 1.
                    DateTime fechaPaga = (from p in db.PERIODO
                                          where p.ID == formalizacion.PERIODO && p.TIPO_PAGO.ToString() == formalizacion.TIPO_PAGO
                                          select p.FECHA_DESDE).FirstOrDefault();

                    // When the payment count is 0, the loop never runs and the loan is saved with
                    // no detail rows. In that case tasa is also 0, because (1 + r)^0 = 1.
                    for (int i = 1; i <= NumeroPagosPositivos; i++)
                    {
                        // Interest is charged on the balance left after the previous installment.
                        // In the example, the first installment's interest is 1000 * 0.01 = 10,
                        // its principal part is 78.8488, and the balance becomes 921.1512.
                        var interesCalculo = saldoPrestamo * TasaTotal;
                        var cuotaCalculo = Convert.ToDouble(formalizacion.MONTO) * TasaTotal;
                        
                        // A zero rate makes tasa 0, so the loan is split evenly instead, for
                        // example 1200 over 12 payments gives 100. Otherwise the fixed annuity
                        // installment is MONTO * r / tasa, rounded to four decimals.
                        cuotaCalculo = tasa == 0 ? Math.Round(Convert.ToDouble(formalizacion.MONTO) / NumeroPagosPositivos, 4) : Math.Round(cuotaCalculo / tasa, 4);

                        //Calcular amortización
                        amortizacion = cuotaCalculo - interesCalculo;
                        saldoPrincipal = saldoPrestamo - amortizacion;

                        saldoPrestamo = saldoPrincipal;
                        contador++;
                        // Interest accumulates for every iteration, including ones whose row is
                        // skipped below. This total feeds INTERES_PRINCIPAL and TOTAL.
                        interesGeneradoT = interesGeneradoT + interesCalculo;

                        // Only installments that reduce principal become rows. A skipped last
                        // installment leaves fechaPago at its default value.
                        if (amortizacion > 0)
                        {
                            int? dias = (from d in db.TIPO_PAGO
                                         where d.ID.ToString() == formalizacion.TIPO_PAGO
                                         select d.DIAS).FirstOrDefault();

                            if (i == 1)
                            {

                                // The first due date is one payment interval after the period's
                                // FECHA_DESDE.
                                fechaPrimeraCuota = fechaPaga.AddDays(Convert.ToDouble(dias));

                                DataRow dRow1 = Tabla.NewRow();
                                dRow1["PRESTAMO"] = 0;
                                dRow1["FECHA"] = fechaPrimeraCuota;
                                dRow1["SALDO_PRINCIPAL"] = Convert.ToDecimal(saldoPrincipal);
                                dRow1["CUOTA"] = Convert.ToDecimal(cuotaCalculo);
                                dRow1["CANT_CUOTA"] = contador;
                                dRow1["INTERES"] = Convert.ToDecimal(interesCalculo);
                                dRow1["AMORTIZACION"] = Convert.ToDecimal(amortizacion);
                                dRow1["FECHA_CREACION"] = DateTime.Now;
                                dRow1["USUARIO_CREACION"] = User.Identity.GetUserName();
                                dRow1["PAGADA"] = "N";
                                dRow1["APLICA_INTERES"] = "true";

                                Tabla.Rows.Add(dRow1);

                            }
                            else
                            {
                                // Year 1 means no later installment has been dated yet, so the
                                // chain starts from the first due date; after that, each date is
                                // the previous one plus the interval.
                                if (fechaUltimaCuota.Year != 1)
                                {
                                    fechaUltimaCuota = fechaUltimaCuota.AddDays(Convert.ToDouble(dias));
                                }
                                else
                                {
                                    fechaUltimaCuota = fechaPrimeraCuota.AddDays(Convert.ToDouble(dias));
                                }

                                DataRow dRow = Tabla.NewRow();
                                dRow["PRESTAMO"] = 0;
                                dRow["FECHA"] = fechaUltimaCuota;
                                dRow["SALDO_PRINCIPAL"] = Convert.ToDecimal(saldoPrincipal);
                                dRow["CUOTA"] = Convert.ToDecimal(cuotaCalculo);
                                dRow["CANT_CUOTA"] = contador;
                                dRow["INTERES"] = Convert.ToDecimal(interesCalculo);
                                dRow["AMORTIZACION"] = Convert.ToDecimal(amortizacion);
                                dRow["FECHA_CREACION"] = DateTime.Now;
                                dRow["USUARIO_CREACION"] = User.Identity.GetUserName();
                                dRow["PAGADA"] = "N";
                                dRow["APLICA_INTERES"] = "true";

                                Tabla.Rows.Add(dRow);

                                // The end date is taken only from the final iteration's row.
                                if (i == NumeroPagosPositivos)
                                {
                                    fechaPago = fechaUltimaCuota;
                                }

                            }
                        }
                    }
                    #endregion

                    #region Guardar tabla
                    // PRESTAMO is left out here; the link to the loan comes from adding each
                    // detail to the header's navigation collection.
                    var detalles = Tabla.Rows.Cast<DataRow>().Select(row => new PRESTAMO_DETALLE()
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

                    using (var context = new QuadeVanEntities())
                    {
                        PRESTAMO insert_prestamo = new PRESTAMO()
                        {
                            SOCIO = formalizacion.SOCIO_ID,
                            TIPO_PRESTAMO = formalizacion.TIPO_PRESTAMO,
                            MONEDA = formalizacion.MONEDA,
                            MONTO = formalizacion.MONTO,
                            PLAZO = Convert.ToInt32(NumeroPagosPositivos),
                            RAZON = formalizacion.RAZON,
                            REFERENCIA = formalizacion.REFERENCIA,
                            ESTADO = 6,
                            FECHA_CREACION = DateTime.Now,
                            USUARIO_CREACION = User.Identity.GetUserName(),
                            FECHA_INICIO = fechaPrimeraCuota,
                            FECHA_FIN = fechaPago,
                            FECHA_PAGO = fechaPaga,
                            SOLICITUD = formalizacion.SOLICITUD,
                            FIADOR = formalizacion.SOCIO_ID_FIADOR,
                            TASA_INTERES = interes,
                            INTERES_PRINCIPAL = Convert.ToDecimal(interesGeneradoT),
                            TOTAL = formalizacion.MONTO + Convert.ToDecimal(interesGeneradoT),
                            DESEMBOLSO = "N",
                            TIPO_PAGO = Convert.ToInt32(formalizacion.TIPO_PAGO),
                            PERIODO = formalizacion.PERIODO,
                            TIPO_DEDUCCION = formalizacion.TIPO_DEDUCCION,
                            CAMBIO_FIADOR = "N",
                            REESTRUCTURACION = "N",
                            RETIRO = "N",
                        };

                        foreach (var row in detalles)
                        {
                            insert_prestamo.PRESTAMO_DETALLE.Add(row);
                        }

                        // The header and every detail row are saved in one SaveChanges inside a
                        // transaction, so a failure rolls back all of them.
                        using (var dbContextTransaction = context.Database.BeginTransaction())
                        {
                            try
                            {
                                context.PRESTAMO.Add(insert_prestamo);
                                context.SaveChanges();
                                // The identity ID is available only after SaveChanges has run.
                                prestamo = insert_prestamo.ID;
                                success = true;
                                dbContextTransaction.Commit();
                            }
                            catch (Exception e)
                            {
                                dbContextTransaction.Rollback();
                                Console.WriteLine("Error occurred.");
                                success = false;
                                // The exception text is appended straight after the Spanish
                                // message and returned to the client, while prestamo stays 0.
                                message = "Error al insertar los datos" + e.Message;
                            }
                        }
                    }
                    #endregion
                }
                else
                {
                    success = false;
                    message = "El tipo de prestamo no se encuentra configurado";
                }
            }

            return new JsonResult { Data = new { success = success, message = message, prestamo = prestamo } };
        }
        #endregion

        #region Reportes
        /// <summary>
        /// Shows the amortization report for a loan number passed to the report's first parameter.
        /// That parameter is hidden so the user cannot change it.
        /// </summary>
        public ActionResult FormatoAmortizacion(int? NoPrestamo)
        {
            rptAmortizacion rpt = new rptAmortizacion();

            rpt.Parameters[0].Value = NoPrestamo;
            rpt.Parameters[0].Visible = false;
            
            // A null int? turns into an empty string, so this branch tells a missing loan number
            // apart from a real one.
            if (!String.IsNullOrEmpty(NoPrestamo.ToString()))
            {
                ViewBag.DatosPrestamo = "Número de Préstamo: " + NoPrestamo;
            }
            else
            {
                ViewBag.DatosPrestamo = "No hay prestamo";
            }
            
            return View(rpt);
        }

        /// <summary>
        /// Works like FormatoAmortizacion but for the promissory-note report: it passes the loan
        /// number the same way and builds the same ViewBag caption.
        /// </summary>
        public ActionResult FormatoPagare(int? NoPrestamo)
        {
            rptPagare rpt = new rptPagare();

            rpt.Parameters[0].Value = NoPrestamo;
            rpt.Parameters[0].Visible = false;
            
            if (!String.IsNullOrEmpty(NoPrestamo.ToString()))
            {
                ViewBag.DatosPrestamo = "Número de Préstamo: " + NoPrestamo;
            }
            else
            {
                ViewBag.DatosPrestamo = "No hay prestamo";
            }

            return View(rpt);
        }
        #endregion

        /// <summary>
        /// Returns 400 when no ID is given and 404 when no loan matches. Otherwise it shows the
        /// loan with four drop-downs preselected to its current state, request, reference and loan
        /// type.
        /// </summary>
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            PRESTAMO pRESTAMO = db.PRESTAMO.Find(id);
            if (pRESTAMO == null)
            {
                return HttpNotFound();
            }
            ViewBag.ESTADO = new SelectList(db.ESTADO_PRESTAMO, "ID", "DESCRIPCION", pRESTAMO.ESTADO);
            ViewBag.SOLICITUD = new SelectList(db.PRESTAMO_SOLICITUD, "ID", "RAZON", pRESTAMO.SOLICITUD);
            ViewBag.REFERENCIA = new SelectList(db.REFERENCIA_PRESTAMO, "ID", "DESCRIPCION", pRESTAMO.REFERENCIA);
            ViewBag.TIPO_PRESTAMO = new SelectList(db.TIPO_PRESTAMO, "ID", "DESCRIPCION", pRESTAMO.TIPO_PRESTAMO);
            return View(pRESTAMO);
        }
    }
}
