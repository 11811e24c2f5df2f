/*
 * Holds a fiscal-year closing form: year, excedente and note fields with labels, plus estado and
 * tipo strings and a CIERRE_DETALLE list. Only display labels are applied, and nothing is
 * validated.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models.ViewModels
{
    public class BonoEducativoViewModel
    {
        [Display(Name = "Año")]
        public int fiscal { get; set; }
        public string estado { get; set; }
        public string tipo { get; set; }
        [Display(Name = "Excedente")]
        public decimal excedente { get; set; }
        [Display(Name ="Nota")]
        public string nota { get; set; }
        public List<CIERRE_DETALLE> Cierre_Detalles { get; set; }
    }
}
