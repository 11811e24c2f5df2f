/*
 * Builds the loan formalization form from one existing loan request. It loads the request, then
 * the member and guarantor it points to, then the open periods matching the member's payment type,
 * and passes everything to the view through ViewBag. Most dropdowns are SelectLists filtered to
 * the single value already on the request, so the form shows that value rather than a full choice.
 */
using System.Data;
using System.Linq;
using System.Web.Mvc;

namespace QuadeVan.Controllers
{
    public partial class PrestamosController : Controller
    {
		/// <summary>
		/// Returns the view with no model; all data travels in ViewBag, so the view's field names
		/// must match the keys set here.
		/// </summary>
		public ActionResult Formalizacion(int? solicitud)
        {
            // FirstOrDefault gives null when no request has this id, and the later reads of
            // referencia_solicitud members would then throw.
            var referencia_solicitud = db.PRESTAMO_SOLICITUD.Where(x => x.ID == solicitud).Select(
                r => new {
                    REFERENCIA = r.REFERENCIA,
                    MONEDA = r.MONEDA,
                    TIPO_PRESTAMO = r.TIPO_PRESTAMO,
                    RAZON = r.RAZON,
                    PLAZO = r.PLAZO,
                    MONTO = r.MONTO,
                    FIADOR = r.FIADOR,
                    SOCIO = r.SOCIO
                }).FirstOrDefault();

            // NOMBRE is taken from the related AGENCIA1 record; the projection is repeated for the
            // guarantor below.
            var dato_socio = db.PERSONA.Where(x => x.ID == referencia_solicitud.SOCIO).Select(
                r =>
                new
                {
                    ID = r.ID,
                    NO_EMPLEADO = r.NO_EMPLEADO,
                    CEDULA = r.CEDULA,
                    NOMBRES = r.NOMBRES,
                    SALARIO = r.SALARIO,
                    CUOTA_AHORRO = r.CUOTA_AHORRO,
                    TIPO_PAGO = r.TIPO_PAGO,
                    NOMBRE = r.AGENCIA1.NOMBRE
                }
                ).FirstOrDefault();

            // FIADOR may match no person, so dato_fiador is read with ?. further down, unlike
            // dato_socio.
            var dato_fiador = db.PERSONA.Where(x => x.ID == referencia_solicitud.FIADOR).Select(
                r =>
                new
                {
                    ID = r.ID,
                    NO_EMPLEADO = r.NO_EMPLEADO,
                    CEDULA = r.CEDULA,
                    NOMBRES = r.NOMBRES,
                    SALARIO = r.SALARIO,
                    CUOTA_AHORRO = r.CUOTA_AHORRO,
                    TIPO_PAGO = r.TIPO_PAGO,
                    NOMBRE = r.AGENCIA1.NOMBRE
                }
                ).FirstOrDefault();

            // Keeps only periods with ESTADO "A" and the member's payment type; the label joins
            // number and year, so NUMERO 3 gives "3/" followed by YEAR.
            var periodo = db.PERIODO.Where(p => p.TIPO_PAGO == dato_socio.TIPO_PAGO && p.ESTADO == "A").Select(p => new { ID = p.ID, PERIODO = p.NUMERO + "/" + p.YEAR }).ToList();

			// The status list offers only the row with ID 4.
			ViewBag.ESTADO = new SelectList(db.ESTADO_PRESTAMO.Where(x => x.ID == 4), "ID", "DESCRIPCION");
			ViewBag.SOLICITUD = new SelectList(db.PRESTAMO_SOLICITUD.Where(x => x.ID == solicitud), "ID", "ID");
			ViewBag.REFERENCIA = new SelectList(db.REFERENCIA_PRESTAMO.Where(x => x.ID == referencia_solicitud.REFERENCIA), "ID", "DESCRIPCION");
			ViewBag.TIPO_PRESTAMO = new SelectList(db.TIPO_PRESTAMO.Where(x => x.ID == referencia_solicitud.TIPO_PRESTAMO), "ID", "DESCRIPCION");
			ViewBag.MONEDA = new SelectList(db.TIPO_MONEDA.Where(x => x.ID == referencia_solicitud.MONEDA), "ID", "DESCRIPCION");
			ViewBag.PERIODO = new SelectList(periodo, "ID", "PERIODO");

            ViewBag.RAZON = referencia_solicitud.RAZON;
            ViewBag.PLAZO = referencia_solicitud.PLAZO;
            ViewBag.MONTO = referencia_solicitud.MONTO;

            ViewBag.ID_SOCIO = dato_socio.ID;
            ViewBag.NOMBRE_SOCIO = dato_socio.NOMBRES;
            ViewBag.EMPLEADO = dato_socio.NO_EMPLEADO;
            ViewBag.CEDULA = dato_socio.CEDULA;
            ViewBag.SALARIO = dato_socio.SALARIO;
            ViewBag.CUOTA = dato_socio.CUOTA_AHORRO;
            ViewBag.TIPO_PAGO = new SelectList(db.TIPO_PAGO.Where(x => x.ID == dato_socio.TIPO_PAGO), "ID", "DESCRIPCION");
            ViewBag.AGENCIA = dato_socio.NOMBRE;

            // Null-conditional reads leave these ViewBag entries null when there is no guarantor.
            ViewBag.ID_FIADOR = dato_fiador?.ID;
            ViewBag.NOMBRE_FIADOR = dato_fiador?.NOMBRES;
            ViewBag.EMPLEADO_FIADOR = dato_fiador?.NO_EMPLEADO;
            ViewBag.CEDULA_FIADOR = dato_fiador?.CEDULA;

            // Deduction types are limited to IDs 1 and 2.
            ViewBag.TIPO_DEDUCCION = new SelectList(db.TIPO_DEDUCCION.Where(c => c.ID == 1 || c.ID == 2), "ID", "DESCRIPCION");

            return View();
        }
	}
}
