/*
 * Holds a planilla selection (period string and payment type) with its PLANILLA_DETALLE rows,
 * which stay null until assigned.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models.ViewModels
{
    public class PlanillaViewModel
    {
        [Display(Name ="Periodo")]
        public string periodo { get; set; }
        [Display(Name ="Tipo de Pago")]
        public int pago { get; set; }
        public List<PLANILLA_DETALLE> Planilla_Detalles { get; set; }
    }
}
