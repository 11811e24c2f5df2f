/*
 * Carries a DESDE to HASTA date range and a TIPO string, and its Display attributes supply the
 * labels Desde, Hasta and Tipo.
 */
using System;

namespace QuadeVan.Models.ViewModels
{
    public class RevalorizacionViewModel
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "Desde")]
        public DateTime DESDE { get; set; }
        [System.ComponentModel.DataAnnotations.Display(Name = "Hasta")]
        public DateTime HASTA { get; set; }
        [System.ComponentModel.DataAnnotations.Display(Name = "Tipo")]
        public string TIPO { get; set; }
    }
}
