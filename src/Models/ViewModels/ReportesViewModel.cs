/*
 * Carries report filter values: a socio, a pago, an Agencia, a FechaInicio to FechaFin date range
 * and the PpInicio and PpFin strings.
 */
using System;

namespace QuadeVan.Models.ViewModels
{
    public class ReportesViewModel
    {
        public string PpInicio { get; set; }

        public int socio { get; set; }

        public int pago { get; set; }

        public string PpFin { get; set; }

        public int Agencia { get; set; }

        public DateTime FechaInicio { get; set; }
        public DateTime FechaFin { get; set; }
    }
}
