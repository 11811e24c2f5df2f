/*
 * Builds a member's credit-analysis report by combining contributions, the current savings
 * balance, the requested loan amount and a savings-to-salary ratio, then writing them into hidden
 * parameters of the controller's report object. The document-viewer partial runs that same action
 * first, so the shared report holds this member's values before it is rendered. The export action
 * sends the report's current state and does not set any values itself. Small property-only classes
 * at the end hold id, name, member, guarantor and amount details.
 */
using QuadeVan.Models.LogicaNegocio;
using DevExpress.Web.Mvc;
using System;
using System.Data;
using System.Linq;
using System.Web.Mvc;

namespace QuadeVan.Controllers
{
    public partial class PrestamosController : Controller
    {

        public ActionResult RptAnalisisCredito(int Socio)
        {
            var aportaciones = SolicitudLogic.Aportaciones(Socio);
            var aportacionesTexto = aportaciones.ToString("N2");

            // If the member has no savings row, FirstOrDefault returns the type's default value.
            var ahorro = db.AHORRO.Where(a => a.SOCIO == Socio).Select(a => a.SALDO_ACTUAL).FirstOrDefault();
            var AhorrosNormal = ahorro.ToString("N2");

            var GastoSoporteML = Convert.ToDecimal(aportacionesTexto) + Convert.ToDecimal(AhorrosNormal);

            decimal PrestamoSolicitado = SolicitudLogic.MontoPrestamo(Socio);

            var socioS = db.PERSONA.Where(p => p.ID == Socio && p.FECHA_BAJA == null).FirstOrDefault();
            // A missing member, or one with a FECHA_BAJA set, gets a 404 instead of a report.
            if (socioS == null)
            {
                return HttpNotFound();
            }

            var CuotaAhorro = socioS.CUOTA_AHORRO;
            var ca = CuotaAhorro.ToString("N2");

            var SalarioS = socioS.SALARIO;
            var salarioTexto = SalarioS.ToString("N2");

            var periodo = db.spGetPeriodo(DateTime.Now.Date, socioS.TIPO_PAGO, 1).FirstOrDefault();

            var montoPeriodo = db.spGetAplicacionAhorro(Socio, periodo, socioS.TIPO_PAGO).FirstOrDefault();

            decimal montoAhorrado = 0;
            // A null or non-positive result from the procedure leaves the saved amount at zero.
            if (montoPeriodo > 0)
            {
                montoAhorrado = Convert.ToDecimal(montoPeriodo);
            }

            // The quota plus the period's saved amount, as a percentage of salary: with a quota of
            // 50, 25 saved and a salary of 500, the ratio is 15.00%.
            decimal porcentajeGasto = ((Convert.ToDecimal(ca) + montoAhorrado) / Convert.ToDecimal(salarioTexto)) * 100;

            var RelacionGastoSM = porcentajeGasto.ToString("N2") + "%";

            //Parameters
            report.Parameters[0].Value = Socio;
            // Each parameter is hidden, so its value reaches the report without being shown to the
            // user for input.
            report.Parameters[0].Visible = false;

            report.Parameters[1].Value = GastoSoporteML;
            report.Parameters[1].Visible = false;

            report.Parameters[2].Value = PrestamoSolicitado;
            report.Parameters[2].Visible = false;

            report.Parameters[3].Value = "Aun no funciona";
            report.Parameters[3].Visible = false;

            report.Parameters[4].Value = "Aun no funciona";
            report.Parameters[4].Visible = false;

            report.Parameters[5].Value = RelacionGastoSM;
            report.Parameters[5].Visible = false;


            return View(report);
        }

        public ActionResult DocumentViewerPartial(int Socio)
        {
            // Called only for its side effect of filling the report's parameters, and its result
            // is discarded.
            RptAnalisisCredito(Socio);

            return PartialView("_DocumentViewerPartial", report);
        }

        public ActionResult DocumentViewerPartialExport()
        {

            // Exports whatever values the report currently holds.
            return DocumentViewerExtension.ExportTo(report, Request);
        }

    }

    class getDetailsSolped
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    class getDetailsPrestamo
    {
        public int Id { get; set; }
        public int Socio { get; set; }
        public string Name { get; set; }
        public string Cedula { get; set; }
        public decimal? Monto { get; set; }
        
    }

    class getDetailsPrestamoFiador
    {
        public int Id { get; set; }
        public int Socio { get; set; }
        public string Name { get; set; }
        public int? Fiador { get; set; }
        public string NameFiador { get; set; }
        public string Cedula { get; set; }
        public decimal? Monto { get; set; }

    }

    class getSocioPorTipoPago
    {
        public int Value { get; set; }
        public string Text { get; set; }
    }
}
