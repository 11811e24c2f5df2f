/*
 * Computes the amounts the cash desk shows before a payment and returns each result as a JSON
 * object whose R flag marks success and whose M carries a message. Pending contribution
 * installments are summed from APORTACION_DETALLE. Funeral-aid detail rows for a period are
 * totalled together with the deceased's data. A fund's remaining balance is expressed as a
 * percentage, and today's buy or sell exchange rate is looked up. The methods read through the db
 * context shared across the partial class, and none of them saves changes.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Models.ViewModels;
using Microsoft.AspNet.Identity;

namespace QuadeVan.Controllers
{
    public partial class CajaController : Controller
    {
        #region "Aportaciones"      
        /// <summary>
        /// Only paga "AB" computes anything; any other value returns R false, an empty message and
        /// zero amounts. cuotas is how many pending installments to take; if fewer remain, Take
        /// returns the ones available. For example, cuotas 3 with unpaid MONTO values 100, 100 and
        /// 50 gives Monto 250.
        /// </summary>
        public JsonResult GetMontoAportacion(int aportacion, string paga, int cuotas)
        {
            int totalregis = 1;
            bool Resultado = false;
            string Msg = "";
            decimal TotalPagar = 0;
            decimal totalMora = 0;
            // The table stages the selected installments in a detail-row layout. Only MONTO is
            // read back from it; the other columns get fixed fillers: INTERES 0, PAGADO "N", the
            // current time and user, and ROC 0.
            DataTable taperiodos = new DataTable();
            taperiodos.Columns.Add("ID", typeof(int));
            taperiodos.Columns.Add("CUOTA", typeof(decimal));
            taperiodos.Columns.Add("MONTO", typeof(decimal));
            taperiodos.Columns.Add("INTERES", typeof(decimal));
            taperiodos.Columns.Add("PERIODO", typeof(string));
            taperiodos.Columns.Add("PAGADO", typeof(string));
            taperiodos.Columns.Add("FECHA_PAGO", typeof(DateTime));
            taperiodos.Columns.Add("USUARIO_PAGO", typeof(string));
            taperiodos.Columns.Add("ROC", typeof(int));

            try
            {
                if (paga == "AB")
                {
                    totalregis = cuotas;

                    // Ordering by ID before Take selects the unpaid rows with the lowest IDs for
                    // this aportacion.
                    var cuotaspagaran = (from c in this.db.APORTACION_DETALLE
                                         where c.PAGADO == "N" && c.APORTACION == aportacion
                                         select new
                                         {
                                             c.ID,
                                             c.CUOTA,
                                             c.MONTO,
                                             c.PERIODO
                                         })
                                      .OrderBy(o => o.ID)
                                      .Take(totalregis).ToList();

                    foreach (var i in cuotaspagaran)
                    {
                        taperiodos.Rows.Add(new object[] { i.ID, i.CUOTA, i.MONTO, 0, i.PERIODO, "N", DateTime.Now, User.Identity.GetUserName(), 0 });
                    }


                    // Obtener Monto.
                    decimal Monto = 0;

                    foreach (DataRow dr in taperiodos.Rows)
                    {
                        Monto += Convert.ToDecimal(dr["MONTO"]);
                    }

                    //obtener totales
                    // The total owed is principal only, because no interest is added to the rows.
                    TotalPagar = Monto;
                    // MontoMora receives the CUOTA of whichever detail row of the aportacion the
                    // query returns first, with no PAGADO filter or ordering. If the aportacion
                    // has no rows, it is 0.
                    totalMora = (from p in this.db.APORTACION_DETALLE where p.APORTACION == aportacion select p.CUOTA).FirstOrDefault();
                    Resultado = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes R false with its text in M. The amounts keep whatever
                // values they had reached before the failure.
                Msg = ex.Message;
                Resultado = false;
            }

            // Math.Round with two digits uses the default to-even rounding at midpoints, so 10.125
            // becomes 10.12.
            return new JsonResult { Data = new { R = Resultado, M = Msg, Monto = Math.Round(TotalPagar, 2), MontoMora = Math.Round(totalMora, 2) } };
        }


        #endregion


        #region "Préstamos"
        [HttpPost]
        public ActionResult ValidarPeriodo(int tipo_pago, string periodo)
        {
            bool Resultado = false;
            string Msg = "";
            // Returns R false and an empty message whatever tipo_pago and periodo are.
            return new JsonResult { Data = new { R = Resultado, M = Msg} };
        }
        #endregion

        #region "Ayuda Funeral"
        /// <summary>
        /// Resolves the displayed period to a PERIODO ID using the socio's TIPO_PAGO and requires
        /// that period's ESTADO to be "A". Only then does it sum the unpaid detail rows matching
        /// the period, the receiving socio and socio_ocur. Each failing step leaves R false with
        /// its own message.
        /// </summary>
        public JsonResult GetMontoAyudaFuneral(int socio, string periodo, int socio_ocur)
        {
            bool Resultado = false;
            string Msg = "";
            string FalleNom = "";
            string FechaOcur = "";
            string per = "";
            int parentezco = 0;
            decimal totalPagoAF = 0;

            try
            {
                var tipopago = (from p in this.db.PERSONA where p.ID == socio select p.TIPO_PAGO).FirstOrDefault();

                // An empty or null result from PeriodoSistemaUno is treated as a period that does
                // not exist.
                per =QuadeVan.Models.LogicaNegocio.SolicitudLogic.PeriodoSistemaUno(tipopago, periodo);

                if (string.IsNullOrEmpty(per))
                {
                    Msg = "El Periodo no existe";
                    Resultado = false;
                }
                else
                {
                    var estadoPeriodo = (from x in this.db.PERIODO
                                         where x.ID == per && x.TIPO_PAGO == tipopago
                                         select x.ESTADO).FirstOrDefault();
                    if (estadoPeriodo == "A")
                    {

                        // For example, two unpaid rows of 500 and 250 give TOTALPAGOAF 750.
                        var detalleAyuda = this.db.AYUDA_FUNERAL_DET.Where(b => b.PERIODO == per && b.SOCIO_OCURRENCIA == socio_ocur && b.SOCIO == socio && b.PAGADO == "N").ToList();
                        if (detalleAyuda.Count() > 0)
                        {
                            foreach (var i in detalleAyuda)
                            {
                                totalPagoAF = totalPagoAF + i.MONTO;

                            }
                            // The header row is found by the period and by socio_ocur, the member
                            // the event belongs to, not by the socio receiving the aid.
                            var ayudaFuneral = this.db.AYUDA_FUNERAL.Where(b => b.PERIODO == per && b.SOCIO == socio_ocur).FirstOrDefault();

                            // ToShortDateString formats the date with the current thread culture.
                            FechaOcur = ayudaFuneral.FECHA_OCURRENCIA.ToShortDateString();
                            FalleNom = ayudaFuneral.NOMBRE_FALLECIDO;
                            parentezco = ayudaFuneral.PARENTESCO;



                            Resultado = true;

                        }
                        else
                        {
                            Resultado = false;
                            Msg = "No hay ayuda funeral que recibir.";
                        }
                    }
                    else
                    {
                        Msg = "El Periodo se encuentra cerrado, para generar la ayuda funeral " +
                            "debe ser con un periodo abierto, comuniquese con su Administrador!!!";
                        Resultado = false;
                    }
                }
              

            }
            catch (Exception ex)
            {
                Msg = ex.Message;
                Resultado = false;
            }

            return new JsonResult { Data = new { R = Resultado, M = Msg, FalleNom, FechaOcur, parentezco, TOTALPAGOAF = totalPagoAF } };
        }

        //Ayuda Funeral Retirar
        public JsonResult GetAyudaFuneral_Retirar(int socio, string Periodo)
        {
            bool Resultado = false;
            string Msg = "";
            string FalleNom = "";
            string FechaOcur = "";
            int parentezco = 0;
            decimal totalPagoAF = 0;
        
           
            var tipopago = (from p in this.db.PERSONA where p.ID == socio select p.TIPO_PAGO).FirstOrDefault();
            //Lista de periodos del sistema uno con el formato que muestra el grid
            var PeriodosSistemaUNO = (from p in this.db.PERIODO
                                     where p.TIPO_PAGO == tipopago
                                     select new
                                     {
                                         // A period with NUMERO 5 yields "PP5/" followed by its
                                         // YEAR, which must equal the Periodo argument exactly.
                                         Periodo = "PP" + p.NUMERO + "/" + p.YEAR,
                                         p.ID,
                                     }).ToList();

            // When no period text matches, PeriodoInicio is null.
            string PeriodoInicio = PeriodosSistemaUNO.Where(p => p.Periodo == Periodo).Select(p => p.ID).FirstOrDefault();
                        
            //get total now 
            var detAyudaFuneral = this.db.AYUDA_FUNERAL_DET.Where(a => a.PERIODO == PeriodoInicio && a.SOCIO_OCURRENCIA == socio).ToList();
            if (detAyudaFuneral.Count > 0)
            {
                foreach (var i in detAyudaFuneral)
                {
                    totalPagoAF = totalPagoAF + i.MONTO;
                }

                var ayudaFuneral = this.db.AYUDA_FUNERAL.Where(b => b.PERIODO == PeriodoInicio && b.SOCIO == socio).FirstOrDefault();

                FechaOcur = ayudaFuneral.FECHA_OCURRENCIA.ToShortDateString();
                FalleNom = ayudaFuneral.NOMBRE_FALLECIDO;
                parentezco = ayudaFuneral.PARENTESCO;



                Resultado = true;

            }
            else
            {
                Resultado = false;
                Msg = "No hay ayuda funeral que recibir.";
            }


            return new JsonResult { Data = new { R = Resultado, M = Msg, FalleNom, FechaOcur, parentezco, TOTALPAGOAF = totalPagoAF } };
        }
        #endregion

        //Calcula el porcentaje del fondo
        public decimal AlertaFondo(int fondo)
        {
            // Returns SALDO_ACTUAL as a percentage of the fund's MONTO; MONTO 2000 with
            // SALDO_ACTUAL 500 gives 25.
            decimal fondoInicial = (from f in this.db.TIPO_FONDO where f.ID == fondo select f.MONTO).FirstOrDefault();
            decimal? saldoActual = (from f in this.db.TIPO_FONDO where f.ID == fondo select f.SALDO_ACTUAL).FirstOrDefault();
            // A null decimal? prints as an empty string, so this check turns a null balance into
            // 0.
            if (string.IsNullOrEmpty(saldoActual.ToString()))
            {
                saldoActual = 0;
            }
            decimal porcentaje = 0;

            porcentaje = (100 * Convert.ToDecimal(saldoActual)) / fondoInicial;

            return porcentaje;
        }


        #region "Gral"

        [HttpPost]
        public JsonResult GetTipo_Cambio(GetTcViewModel transac)
        {
            //TC: Dolar a cordoba
            decimal tipocambio = 0;
            string Msg = "";
            bool Resultado = false;

            // "C" reads the COMPRA rate and "V" reads the VENTA rate; any other type leaves the
            // rate at 0, which the fallback below handles.
            if (transac.type == "C")
            {
                // Comparing year, month and day separately matches today's row whatever time of
                // day FECHA holds.
                tipocambio = (from t in this.db.TIPO_CAMBIO where t.FECHA.Year == DateTime.Now.Year && t.FECHA.Month == DateTime.Now.Month && t.FECHA.Day == DateTime.Now.Day select t.COMPRA).FirstOrDefault();
            }
            else if (transac.type == "V")
            {
                tipocambio = (from t in this.db.TIPO_CAMBIO where t.FECHA.Year == DateTime.Now.Year && t.FECHA.Month == DateTime.Now.Month && t.FECHA.Day == DateTime.Now.Day select t.VENTA).FirstOrDefault();
            }

            // When no positive rate is found for today, 1 is returned with R false, so converting
            // by it leaves an amount unchanged.
            if (tipocambio <= 0)
            {
                tipocambio = 1;
                Msg = "No han ingresado el tipo de cambio del día";
                Resultado = false;
            }
            else
            {
                Resultado = true;
            }

            return new JsonResult { Data = new { R = Resultado, TipoCambio = tipocambio, M = Msg } };
        }

        #endregion
    }
}
