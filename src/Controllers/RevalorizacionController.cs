/*
 * Computes a currency revaluation for every active member between two dates. Generar first checks
 * the date range. It then looks up the OFIC rate for each end date in a second database's rate
 * history. When both rates exist, it takes each member's savings, contributions, loan and interest
 * amounts from SolicitudLogic and converts them at both rates. The absolute differences and the
 * period data go into in-memory DataTables, while the JSON response carries only a success flag
 * and a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using QuadeVan.Models.ViewModels;
using QuadeVan.Models;
using QuadeVan.Models.LogicaNegocio;
using System.Data;

namespace QuadeVan.Controllers
{
    public class RevalorizacionController : Controller
    {
        /// <summary>
        /// Main application context, used for the member list.
        /// </summary>
        QuadeVanEntities db = new QuadeVanEntities();
        /// <summary>
        /// A second entity context, read here only for the rate-history table.
        /// </summary>
        SOFTLAND_VALVONIXEntities valvonix = new SOFTLAND_VALVONIXEntities();

        public ActionResult Revalorizacion()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Generar(RevalorizacionViewModel reva)
        {
            bool res = false;
            string message = "";
            decimal TCUSDLastDate = 0; //TIPO DE CAMBIO FECHA FIN
            decimal TCUSDDate = 0; //TIPO DE CAMBIO FECHA INI
            // These totals are declared outside the member loop and overwritten for each member,
            // so after the loop they hold only the last member's values.
            decimal Diferencia = 0;
            decimal AhorroSaldoFechaIni = 0;
            decimal AhorroSaldoFechaFin = 0;
            decimal AportacionHistorial = 0;
            decimal AportacionSaldoFechaFin = 0;
            decimal PrestamoSaldoFechaIni = 0;
            decimal PrestamoSaldoFechaFin = 0;
            decimal InteresSaldoFechaIni = 0;
            decimal InteresSaldoFechaFin = 0;

            DataTable dtAsientoMV = new DataTable();
            DataColumn colNum = dtAsientoMV.Columns.Add("CONSECUTIVO", typeof(int));
            DataColumn colCCta = dtAsientoMV.Columns.Add("CCta", typeof(string));
            DataColumn colFuente = dtAsientoMV.Columns.Add("FUENTE", typeof(string));
            DataColumn colReferencia = dtAsientoMV.Columns.Add("REFERENCIA", typeof(string));
            DataColumn colDebitoLocal = dtAsientoMV.Columns.Add("DEBITO_LOCAL", typeof(decimal));
            DataColumn colDebitoDolar = dtAsientoMV.Columns.Add("DEBITO_DOLAR", typeof(decimal));
            DataColumn colCreditoLocal = dtAsientoMV.Columns.Add("CREDITO_LOCAL", typeof(decimal));
            DataColumn colCreditoDolar = dtAsientoMV.Columns.Add("CREDITO_DOLAR", typeof(decimal));

            // One row per member holding the absolute change in loans, interest, savings and
            // contributions.
            DataTable dtRevalorizacionReporte = new DataTable();
            DataColumn colSocio = dtRevalorizacionReporte.Columns.Add("SOCIO", typeof(int));
            DataColumn colPrestamos = dtRevalorizacionReporte.Columns.Add("PRESTAMOS", typeof(string));
            DataColumn colInteres = dtRevalorizacionReporte.Columns.Add("INTERES", typeof(decimal));
            DataColumn colAhorro = dtRevalorizacionReporte.Columns.Add("AHORRO", typeof(decimal));
            DataColumn colAportacion = dtRevalorizacionReporte.Columns.Add("APORTACION", typeof(decimal));

            // One row per member; the loop sets the period, member, agency and both rates.
            DataTable dtRevalorizacionGN = new DataTable();
            DataColumn fechaInicioGN = dtRevalorizacionGN.Columns.Add("FECHA_INICIO", typeof(DateTime));
            DataColumn fechaFinalGN = dtRevalorizacionGN.Columns.Add("FECHA_FIN", typeof(DateTime));
            DataColumn colSocioGN = dtRevalorizacionGN.Columns.Add("SOCIO_ID", typeof(int));
            DataColumn colAgenciaGN = dtRevalorizacionGN.Columns.Add("AGENCIA", typeof(int));
            DataColumn colRevalorizacionGN = dtRevalorizacionGN.Columns.Add("REVALORIZACION", typeof(decimal));
            DataColumn colTipoCambioDesdeGN = dtRevalorizacionGN.Columns.Add("TIPO_CAMBIO_D", typeof(decimal));
            DataColumn colTipoCambioHastaGN = dtRevalorizacionGN.Columns.Add("TIPO_CAMBIO_H", typeof(decimal));
            DataColumn tipo = dtRevalorizacionGN.Columns.Add("TIPO", typeof(string));

            // DateTime.CompareTo returns 1 only when DESDE is later than HASTA. Equal dates pass
            // and give a one-day period.
            if (reva.DESDE.CompareTo(reva.HASTA) == 1)
            {
                res = false;
                message = "La fecha hasta no puede ser menor que la fecha desde";
            }
            else
            {
                // The OFIC rate is matched by calendar day, ignoring time of day. FirstOrDefault
                // yields 0 when no row matches.
                TCUSDLastDate = (from t in valvonix.TIPO_CAMBIO_HIST
                                 where (t.TIPO_CAMBIO == "OFIC" && t.FECHA.Year == reva.HASTA.Year && t.FECHA.Month == reva.HASTA.Month && t.FECHA.Day == reva.HASTA.Day)
                                 select t.MONTO).FirstOrDefault();

                TCUSDDate = (from t in valvonix.TIPO_CAMBIO_HIST
                             where (t.TIPO_CAMBIO == "OFIC" && t.FECHA.Year == reva.DESDE.Year && t.FECHA.Month == reva.DESDE.Month && t.FECHA.Day == reva.DESDE.Day)
                             select t.MONTO).FirstOrDefault();

                // Both rates must be positive. A missing day's 0 stops the run here, before any
                // division by a rate.
                if (TCUSDDate > 0 && TCUSDLastDate > 0)
                {
                    // Only members whose FECHA_BAJA is null are processed.
                    List<PERSONA> lstSocio = db.PERSONA.Where(s => s.FECHA_BAJA == null).ToList();

                    foreach (PERSONA item in lstSocio)
                    {
                        // Each of the four amounts is fetched from SolicitudLogic by member ID.
                        decimal Ahorros = SolicitudLogic.Ahorros(item.ID);
                        decimal Aportacion = SolicitudLogic.Aportaciones(item.ID);
                        decimal prestamo = SolicitudLogic.MontoSoloPrestamo(item.ID);
                        decimal InteresCuota = SolicitudLogic.MontoInteresea(item.ID);

                        decimal AportacionSaldoFechaIni = 0;
                        decimal AportacionHistorialUSD = 0;
                        decimal PrestamoSaldoFechaIniUSD = 0;
                        decimal InteresSaldoFechaIniUSD = 0;

                        // Savings are valued at both rates. Example: savings 100 at a start rate
                        // of 7.0 and an end rate of 7.5 give 700 and 750.
                        AhorroSaldoFechaIni = (Ahorros * TCUSDDate);
                        AhorroSaldoFechaFin = (Ahorros * TCUSDLastDate);

                        // Dividing by a rate and then multiplying by the same rate returns the
                        // contribution amount up to decimal rounding. Example: 700 / 7 = 100, and
                        // 100 * 7 = 700.
                        AportacionHistorial = (Aportacion / TCUSDDate);
                        AportacionSaldoFechaFin = (Aportacion / TCUSDLastDate);

                        AportacionSaldoFechaIni = (AportacionHistorial * TCUSDDate);
                        AportacionHistorialUSD = (AportacionSaldoFechaFin * TCUSDLastDate);

                        // Loans and interest are valued at both rates, the same way as savings.
                        PrestamoSaldoFechaIni = (prestamo * TCUSDDate);
                        PrestamoSaldoFechaIniUSD = (prestamo * TCUSDLastDate);

                        InteresSaldoFechaIni = (InteresCuota * TCUSDDate);
                        InteresSaldoFechaIniUSD = (InteresCuota * TCUSDLastDate);

                        // Every difference is made absolute, so the report shows only the size of
                        // a change, not its direction. Example: savings valued at 700 and 750 give
                        // 50. Loans valued the same way give 700 - 750 = -50, flipped to 50.
                        Diferencia = AhorroSaldoFechaFin - AhorroSaldoFechaIni;
                        if (Diferencia < 0)
                            Diferencia *= -1;

                        AportacionSaldoFechaFin = AportacionSaldoFechaIni - AportacionHistorialUSD;
                        if (AportacionSaldoFechaFin < 0)
                            AportacionSaldoFechaFin *= -1;

                        PrestamoSaldoFechaFin = PrestamoSaldoFechaIni - PrestamoSaldoFechaIniUSD;
                        if (PrestamoSaldoFechaFin < 0)
                            PrestamoSaldoFechaFin *= -1;

                        InteresSaldoFechaFin = InteresSaldoFechaIni - InteresSaldoFechaIniUSD;
                        if (InteresSaldoFechaFin < 0)
                            InteresSaldoFechaFin *= -1;

                        // The report row for this member stores the four absolute differences.
                        DataRow drRevalorizacion = dtRevalorizacionReporte.NewRow();
                        drRevalorizacion["SOCIO"] = item.ID;
                        drRevalorizacion["PRESTAMOS"] = PrestamoSaldoFechaFin;
                        drRevalorizacion["INTERES"] = InteresSaldoFechaFin;
                        drRevalorizacion["AHORRO"] = Diferencia;
                        drRevalorizacion["APORTACION"] = AportacionSaldoFechaFin;
                        dtRevalorizacionReporte.Rows.Add(drRevalorizacion);

                        DataRow drRevalorizacionGN = dtRevalorizacionGN.NewRow();
                        drRevalorizacionGN["FECHA_INICIO"] = reva.DESDE;
                        drRevalorizacionGN["FECHA_FIN"] = reva.HASTA;
                        drRevalorizacionGN["SOCIO_ID"] = item.ID;
                        // A null AGENCIA is stored as DBNull.Value, which is how a DataRow holds a
                        // missing value.
                        drRevalorizacionGN["AGENCIA"] = (object)item.AGENCIA ?? DBNull.Value;
                        drRevalorizacionGN["TIPO_CAMBIO_D"] = TCUSDDate;
                        drRevalorizacionGN["TIPO_CAMBIO_H"] = TCUSDLastDate;
                        dtRevalorizacionGN.Rows.Add(drRevalorizacionGN);
                    }
                    // Success is set once every member has been processed. The tables built above
                    // are not part of the response.
                    res = true;
                }
                else
                {
                    res = false;
                    message = "Verifique si existe un tipo de cambio para las fechas seleccioonadas.";
                }

            }

            // The client reads Success and Message. On a failed check, Message explains why.
            return new JsonResult
            {
                Data = new
                {
                    Success = res,
                    Message = message
                }
            };
        }

        protected override void Dispose(bool disposing)
        {
            // The main context is released only on explicit disposal.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
