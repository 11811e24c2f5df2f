/*
 * Returns JSON figures for one contribution's detail rows whose PAGADO is "N", chosen by the paga
 * mode. For every mode it loads those rows through the controller's db context and counts them.
 * Mode "PT" also copies them into an in-memory table and sums MONTO into saldoPendiente. Modes
 * "PT" and "AB" both read totalMora from CUOTA of the first detail row for the id. Exceptions are
 * caught and reported through estado and error rather than thrown.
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
        /// <summary>
        /// Any paga value other than "PT" or "AB" leaves every figure at zero, yet estado is still
        /// true.
        /// </summary>
        public JsonResult GetDatoAportacion(int aportacion, string paga)
        {
            var contador = 0;
            var estado = false;
            var error = "";
            decimal totalMora = 0;
            decimal saldoPendiente = 0;

            // Only MONTO is read back from these rows, to build the pending balance.
            var tempData = new DataTable();
            tempData.Columns.Add("ID", typeof(int));
            tempData.Columns.Add("CUOTA", typeof(decimal));
            tempData.Columns.Add("MONTO", typeof(decimal));
            tempData.Columns.Add("INTERES", typeof(decimal));
            tempData.Columns.Add("PERIODO", typeof(string));
            tempData.Columns.Add("PAGADO", typeof(string));
            tempData.Columns.Add("FECHA_PAGO", typeof(DateTime));
            tempData.Columns.Add("USUARIO_PAGO", typeof(string));
            tempData.Columns.Add("ROC", typeof(int));

            try
            {
                var aporteRegistrosPendientes = db.APORTACION_DETALLE.Where(d => d.APORTACION == aportacion && d.PAGADO == "N").Select(d => new {
                    ID = d.ID, APORTACION = d.APORTACION , FECHA_TRANSACCION = d.FECHA_TRANSACCION, CUOTA = d.CUOTA, MONTO = d.MONTO , INTERES = 0
                }).ToList();

            if(paga == "PT")
            {
                contador = aporteRegistrosPendientes.Count();

                var aportesPendientes = db.APORTACION_DETALLE.Where(c => c.PAGADO == "N" && c.APORTACION == aportacion).Select(c => new {
                    ID = c.ID, CUOTA = c.CUOTA , MONTO = c.MONTO, PERIODO = c.PERIODO
                }).ToList();

                foreach(var pendiente in aportesPendientes)
                {
                    // Values are matched to the columns added above by position, so reordering
                    // either side assigns values to the wrong columns or fails on a type mismatch.
                    tempData.Rows.Add(
                        pendiente.ID,
                        pendiente.CUOTA,
                        pendiente.MONTO,
                        0,
                        pendiente.PERIODO,
                        "N",
                        DateTime.Now,
                        User.Identity.GetUserName(),
                        0
                    );
                }

                decimal totalCuotas = 0;
                foreach(DataRow row in tempData.Rows)
                {
                    // Example: unpaid MONTO values 50.00 and 25.506 sum to 75.506, which is
                    // returned as 75.51.
                    totalCuotas = totalCuotas + Convert.ToDecimal(row["MONTO"]);
                }

                saldoPendiente = totalCuotas;
                // With no detail row for the id, the result is converted to 0.
                totalMora = Convert.ToDecimal(db.APORTACION_DETALLE.Where(p => p.APORTACION == aportacion).Select(p => p.CUOTA).FirstOrDefault());
            
            }
            else if(paga == "AB")
            {
                contador = aporteRegistrosPendientes.Count();
                totalMora = Convert.ToDecimal(db.APORTACION_DETALLE.Where(p => p.APORTACION == aportacion).Select(p => p.CUOTA).FirstOrDefault());
            }
        
                estado = true;
            }
            catch(Exception ex)
            {
                // Counts set before the failure stay in the response alongside the message.
                error = ex.Message;
                estado = false;
            }

            // Both amounts are rounded to two decimals with Math.Round's default midpoint-to-even
            // rule.
            return new JsonResult {
            	Data = new {
                    estado = estado,
                    error = error,
                    contador = contador,
                    saldoPendiente = Math.Round(saldoPendiente, 2),
                    totalMora = Math.Round(totalMora, 2)
                }
            };
        }
    }
}
