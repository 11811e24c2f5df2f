/*
 * Computes, for one loan and a payment mode, how many unpaid instalments are involved, the amount
 * to collect and the regular instalment amount, and returns them as JSON. The unpaid
 * PRESTAMO_DETALLE rows of the loan are counted. For the "PT" and "CT" modes they are also copied
 * into an in-memory DataTable, whose rows are then summed. Whether a row adds its full CUOTA or
 * only its AMORTIZACION depends on its position after the already paid rows, compared with the
 * borrower's yearly payment count. Any exception is reported through result and message instead of
 * propagating.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;


namespace QuadeVan.Controllers
{
    public partial class CajaController : Controller
    {
        //Obtiene la cantidad de meses para el prestamo
        public JsonResult GetDatoPrestamo(int prestamo, string paga)
        {
            // Returned as cantMeses: in every mode it counts unpaid instalments, not calendar months.
            int         cuotasPendientes = 0;
            int         pagosAnio = 1;
            bool        resultado = false;
            decimal     totalMontoAmortize;
            string      mensaje = "";
            string      retiro;
            decimal     amortize = 0;
            decimal     cuota = 0;
            
            // 19.03.2022 se define el datatable dtPrestamo
            DataTable dtPrestamo = new DataTable();
            // Rows.Add below matches its values to these columns by position, so adding, removing
            // or reordering a column shifts every later value; within this method only CUOTA and
            // AMORTIZACION are read back.
            dtPrestamo.Columns.Add("ID", typeof(int));
            dtPrestamo.Columns.Add("CUOTA", typeof(decimal));
            dtPrestamo.Columns.Add("AMORTIZACION", typeof(decimal));
            dtPrestamo.Columns.Add("INTERES", typeof(decimal));
            dtPrestamo.Columns.Add("CANT_CUOTA", typeof(int));
            dtPrestamo.Columns.Add("USUARIO_MODIFICACION", typeof(string));
            dtPrestamo.Columns.Add("FECHA_MODIFICACION", typeof(DateTime));
            dtPrestamo.Columns.Add("PAGADA", typeof(string));
            dtPrestamo.Columns.Add("FECHA_PAGO", typeof(DateTime));
            dtPrestamo.Columns.Add("USUARIO_PAGO", typeof(string));
            dtPrestamo.Columns.Add("ROC", typeof(int));
            dtPrestamo.Columns.Add("TRANSACCION_CAJA", typeof(int));
            dtPrestamo.Columns.Add("PRESTAMO", typeof(int));
            dtPrestamo.Columns.Add("PERIODO", typeof(string));
            dtPrestamo.Columns.Add("ROW", typeof(string));


            try
            {

                // Unpaid detail rows (PAGADA "N") of the loan; their count is cuotasPendientes for
                // "PT" and "AB" and the number divided by 4 in "CT".
                var lstPresDet = db.PRESTAMO_DETALLE.Where(d => d.PRESTAMO == prestamo && d.PAGADA == "N");
                var dataCuotas = lstPresDet.Select(d => new
                {
                    d.ID,
                    d.PRESTAMO,
                    d.FECHA,
                    d.CANT_CUOTA,
                    d.CUOTA,
                    d.AMORTIZACION,
                    d.INTERES,
                }).ToList();

                // The borrower id is needed to read the payment type from PERSONA; if no loan
                // matches, FirstOrDefault yields the type's default value.
                int idSocio = db.PRESTAMO.Where(s => s.ID == prestamo).Select(s => s.SOCIO).FirstOrDefault();

                // A paga value other than "PT", "CT" or "AB" skips all three branches, so the call
                // still reports result true with zero counts and amounts.
                if (paga == "PT")
                {
                    cuotasPendientes = dataCuotas.Count();
                    var consulta = db.PRESTAMO_DETALLE.Where(c => c.PAGADA == "N" && c.PRESTAMO == prestamo);
                    var cuotasImpagas = consulta.Select(c => new
                    {
                        c.ID,
                        c.CUOTA,
                        c.CANT_CUOTA,
                        c.AMORTIZACION,
                        c.INTERES

                    }).ToList();

                    // 19.03.2022, se obtienen las cuotas que se han pagado para determinar el comienzo del calculo
                    var query = db.PRESTAMO_DETALLE.Where(c => c.PAGADA == "S" && c.PRESTAMO == prestamo);
                    var pagadas = query.Select(c => new
                    {
                        c.ID,
                        c.CUOTA,
                        c.CANT_CUOTA,
                        c.AMORTIZACION,
                        c.INTERES

                    }).ToList();



                    // aqui se determina si el prestamo es retirado
                    retiro = db.PRESTAMO.Where(r => r.ID == prestamo).Select(r => r.RETIRO).FirstOrDefault();

                    // En la PERSONA se saca el TIPO_PAGO para determinar la cantidad de pagos en el año
                    var diasPago = db.PERSONA.Where(t => t.ID == idSocio).Select(t => t.TIPO_PAGO1.DIAS).FirstOrDefault();

                    // 19.03.2022 se determina la cantidad de pagos en el año
                    pagosAnio = 365 / Convert.ToInt32(diasPago);
                    // Aqui se genera el new row de la tabla de cuotas impagas
                    foreach (var item in cuotasImpagas)
                    {
                        // Values follow the column order of dtPrestamo: the modification and
                        // payment users and dates are filled with the current user and time, and
                        // ROC and TRANSACCION_CAJA with 0.
                        dtPrestamo.Rows.Add(item.ID,
                            item.CUOTA,
                            item.AMORTIZACION,
                            item.INTERES,
                            item.CANT_CUOTA,
                            User.Identity.GetUserName(),
                            DateTime.Now,
                            "N",
                            DateTime.Now,
                            User.Identity.GetUserName(),
                            0,
                            0,
                            prestamo,
                            DBNull.Value
                            );



                    }

                    totalMontoAmortize = 0;

                    // pagosAnio is 365 divided by the payment type's day count using integer
                    // division, so 30 days gives 12 and 7 days gives 52. A day count of 0 throws
                    // DivideByZeroException, which the catch turns into result false. Once more
                    // instalments are paid than that yearly count, every unpaid row contributes
                    // only its AMORTIZACION.
                    if (pagadas.Count() > pagosAnio)
                    {
                        foreach (DataRow drow in dtPrestamo.Rows)
                        {
                            totalMontoAmortize += Convert.ToDecimal(drow["AMORTIZACION"]);
                        }
                    }
                    else
                    {
                        // posicion starts at the number of paid instalments and goes up by one per
                        // unpaid row, so it tracks the position of that row in the payment
                        // schedule.
                        int posicion = pagadas.Count();

                        // For a loan with RETIRO "S" both arms add AMORTIZACION, so every unpaid
                        // row contributes only its AMORTIZACION whatever its position.
                        if (retiro == "S")
                        {
                            foreach (DataRow drow in dtPrestamo.Rows)
                            {
                                posicion += 1;
                                if (posicion <= pagosAnio)
                                {
                                    totalMontoAmortize += Convert.ToDecimal(drow["AMORTIZACION"]);
                                }
                                else
                                {
                                    totalMontoAmortize += Convert.ToDecimal(drow["AMORTIZACION"]);
                                }

                            }
                        }
                        else
                        {
                            foreach (DataRow drow in dtPrestamo.Rows)
                            {
                                posicion += 1;
                                // Example with pagosAnio 12 and 10 paid rows: the first two unpaid
                                // rows reach positions 11 and 12 and add their CUOTA, and rows
                                // from position 13 onward add only AMORTIZACION. With exactly 12
                                // paid rows the first position is already 13, so the total equals
                                // the all-AMORTIZACION case.
                                if (posicion <= pagosAnio)
                                {
                                    totalMontoAmortize += Convert.ToDecimal(drow["CUOTA"]);
                                }
                                else
                                {
                                    totalMontoAmortize += Convert.ToDecimal(drow["AMORTIZACION"]);
                                }

                            }
                        }
                    }
                    amortize = totalMontoAmortize;
                    // monto is read from the CUOTA of a detail row of the loan, paid or not, and
                    // not from the rows summed above.
                    cuota = db.PRESTAMO_DETALLE.Where(p => p.PRESTAMO == prestamo).Select(p => p.CUOTA).FirstOrDefault();
                    // FIN 19.03.2022

 


                }
                else if (paga == "CT")
                {
                    // Integer division: 20 unpaid rows give 5, and fewer than 4 give 0, in which
                    // case no rows are taken and total stays 0.
                    cuotasPendientes = (dataCuotas.Count() / 4);

                    var consulta = db.PRESTAMO_DETALLE.Where(c => c.PAGADA == "N" && c.PRESTAMO == prestamo);
                    // Only the cuotasPendientes unpaid rows with the lowest ID are copied, so the
                    // sum below covers that slice instead of the whole balance.
                    var cuotasImpagas = consulta.Select(c => new
                    {
                        c.ID,
                        c.CUOTA,
                        c.CANT_CUOTA,
                        c.AMORTIZACION,
                        c.INTERES

                    }).OrderBy(x => x.ID).Take(cuotasPendientes).ToList();

                    // 19.03.2022, se obtienen las cuotas que se han pagado para determinar el comienzo del calculo
                    var query = db.PRESTAMO_DETALLE.Where(c => c.PAGADA == "S" && c.PRESTAMO == prestamo);
                    var pagadas = query.Select(c => new
                    {
                        c.ID,
                        c.CUOTA,
                        c.CANT_CUOTA,
                        c.AMORTIZACION,
                        c.INTERES

                    }).ToList();



                    // En la PERSONA se saca el TIPO_PAGO para determinar la cantidad de pagos en el año
                    var diasPago = db.PERSONA.Where(t => t.ID == idSocio).Select(t => t.TIPO_PAGO1.DIAS).FirstOrDefault();

                    // 19.03.2022 se determina la cantidad de pagos en el año
                    pagosAnio = 365 / Convert.ToInt32(diasPago);

                    // Aquí se genera el new row de la tabla de cuotas impagas
                    foreach (var item in cuotasImpagas)
                    {
                        dtPrestamo.Rows.Add(item.ID,
                            item.CUOTA,
                            item.AMORTIZACION,
                            item.INTERES,
                            item.CANT_CUOTA,
                            User.Identity.GetUserName(),
                            DateTime.Now,
                            "N",
                            DateTime.Now,
                            User.Identity.GetUserName(),
                            0,
                            0,
                            prestamo,
                            DBNull.Value
                            );
                    }


                    totalMontoAmortize = 0;

                    // This mode does not read RETIRO, so every loan goes through the same
                    // CUOTA/AMORTIZACION rule; the comparison still uses the count of all paid
                    // rows, not just the slice taken.
                    if (pagadas.Count() > pagosAnio)
                    {
                        foreach (DataRow drow in dtPrestamo.Rows)
                        {
                            totalMontoAmortize += Convert.ToDecimal(drow["AMORTIZACION"]);
                        }
                    }
                    else
                    {
                        // Same positional rule as the "PT" case without RETIRO "S": with pagosAnio
                        // 12, 11 paid rows and 5 taken rows, the first row is at position 12 and
                        // adds CUOTA, and the other four add AMORTIZACION.
                        int posicion = pagadas.Count();

                        foreach (DataRow drow in dtPrestamo.Rows)
                        {
                            posicion += 1;
                            if (posicion <= pagosAnio)
                            {
                                totalMontoAmortize += Convert.ToDecimal(drow["CUOTA"]);
                            }
                            else
                            {
                                totalMontoAmortize += Convert.ToDecimal(drow["AMORTIZACION"]);
                            }

                        }
                    }

                    amortize = totalMontoAmortize;
                    cuota = db.PRESTAMO_DETALLE.Where(p => p.PRESTAMO == prestamo).Select(p => p.CUOTA).FirstOrDefault();

                   

                }
                else if (paga == "AB")
                {
                    // "AB" only counts unpaid rows and reads an instalment amount; amortize stays
                    // 0, so total is returned as 0.
                    cuotasPendientes = dataCuotas.Count();
                    cuota = db.PRESTAMO_DETALLE.Where(p => p.PRESTAMO == prestamo).Select(p => p.CUOTA).FirstOrDefault();
                }

                // Reached only when every query and conversion above has succeeded.
                resultado = true;
            }
            catch (Exception e)
            {
                // Values assigned before the failure, such as cuotasPendientes, are still returned
                // alongside result false.
                mensaje = e.Message;
                resultado = false;
            }

            // Math.Round with two decimals uses banker's rounding by default, so 10.125 becomes
            // 10.12 and 10.135 becomes 10.14. The JsonResult keeps the default JsonRequestBehavior
            // of DenyGet, so MVC only lets POST requests read it.
            return new JsonResult { Data = new { result = resultado, message = mensaje, cantMeses = cuotasPendientes, total = Math.Round(amortize, 2), monto = Math.Round(cuota, 2) } };
        }
    }
}
