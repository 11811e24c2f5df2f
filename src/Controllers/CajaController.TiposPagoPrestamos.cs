/*
 * Supplies JSON option lists for cash-desk dropdowns: payment types chosen by a transaction code
 * string, and a member's loans read from db.PRESTAMO. Each action builds Value/Text items and
 * wraps them in a SelectList naming those properties before serializing. The actions share no
 * state apart from db.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Data;

namespace QuadeVan.Controllers
{
    public partial class CajaController : Controller
    {
        public JsonResult GetTipo_Pago(string transaccion)
        {
            var items = new List<SelectListItem>();

            // Codes other than "6" and "14", including null, match no case and yield an empty
            // list; the "0" placeholder leads each list so the dropdown starts unselected.
            switch (transaccion)
            {
                case "6":
                    items.Add(new SelectListItem { Text = "--Seleccione--", Value = "0" });
                    items.Add(new SelectListItem { Text = "Cancelación Total", Value = "PT" });
                    items.Add(new SelectListItem { Text = "Abono", Value = "AB" });
                    break;
                case "14":
                    items.Add(new SelectListItem { Text = "--Seleccione--", Value = "0" });
                    items.Add(new SelectListItem { Text = "Total", Value = "PT" });
                    break;
            }

            return Json(new SelectList(items, "Value", "Text"));
        }

        public JsonResult GetTipo_Pago_Aportacion(string transaccion)
        {
            var items = new List<SelectListItem>();

            // Only code "10" yields options; any other value returns an empty JSON list.
            if (transaccion == "10")
            {
                items.Add(new SelectListItem { Text = "--Seleccione--", Value = "0" });
                items.Add(new SelectListItem { Text = "Cancelación Total", Value = "PT" });
                items.Add(new SelectListItem { Text = "Abono", Value = "AB" });

            }

            return Json(new SelectList(items, "Value", "Text"));
        }




        public JsonResult GetPrestamos(string socio)
        {


            List<getDetailsPrestamoCaja> lstDetalles = new List<getDetailsPrestamoCaja>();
            // The member id is compared as text, so socio must equal SOCIO's string form exactly;
            // loans with ESTADO 4 or 6 qualify, labelled like "12 - " plus the loan type
            // description.
            lstDetalles = db.PRESTAMO.Where(p => p.SOCIO.ToString() == socio && (p.ESTADO == 4 || p.ESTADO == 6)).Select(p => new getDetailsPrestamoCaja
            {
                Text = p.ID.ToString() + " - " + p.TIPO_PRESTAMO1.DESCRIPCION,
                Value = p.ID
            }).ToList();

            return Json(new SelectList(lstDetalles, "Value", "Text"));


        }

        public JsonResult GetPrestamosCaja(string socio)
        {


            List<getDetailsPrestamoCaja> lstDetalles = new List<getDetailsPrestamoCaja>();
            // Narrows the GetPrestamos filter to TIPO_PRESTAMO 3 with DESEMBOLSO "N", labelling
            // each item with the bare loan id.
            lstDetalles = db.PRESTAMO.Where(p => p.SOCIO.ToString() == socio && (p.ESTADO == 4 || p.ESTADO == 6) && p.TIPO_PRESTAMO == 3 && p.DESEMBOLSO == "N").Select(p => new getDetailsPrestamoCaja
            {
                Text = p.ID.ToString(),
                Value = p.ID
            }).ToList();

            return Json(new SelectList(lstDetalles, "Value", "Text"));


        }



    }
}
