/*
 * Fills ViewBag with the dropdown lists the Retiro view needs, then renders that view without a
 * model.
 */
using System.Linq;
using System.Web.Mvc;

namespace QuadeVan.Controllers
{
    public partial class CajaController : Controller
    {
        public ActionResult Retiro()
        {
            // Each denomination is paired with its currency, so a label reads as the denomination
            // description, two dashes, then the currency symbol.
            var tipo_denominacion = db.TIPO_DENOMINACION.Join(db.TIPO_MONEDA, d => d.MONEDA, m => m.ID, (d, m) => new { ID = d.ID, DESCRIPCION = d.DESCRIPCION + "--" + m.SIMBOLO });
            ViewBag.PARENTESCO = new SelectList(db.PARENTESCO, "ID", "DESCRIPCION").ToList();
            ViewBag.socio_ocurrencia = new SelectList(db.PERSONA, "ID", "NOMBRES");
            ViewBag.FONDO = new SelectList(db.TIPO_FONDO, "ID", "DESCRIPCION");
            // Only four transaction types, IDs 4, 9, 14 and 17, are offered.
            ViewBag.TRANSACCION = new SelectList(db.TRANSACCION_CAJA.Where(x => x.ID_TRANSACCION_CAJA == 4 || x.ID_TRANSACCION_CAJA == 14 || x.ID_TRANSACCION_CAJA == 17 || x.ID_TRANSACCION_CAJA == 9), "ID_TRANSACCION_CAJA", "DESCRIPCION");
            ViewBag.denominacion = new SelectList(tipo_denominacion, "ID", "DESCRIPCION");
            ViewBag.denominacion_recibida = new SelectList(tipo_denominacion, "ID", "DESCRIPCION");
            return View();
        }
    }
}
