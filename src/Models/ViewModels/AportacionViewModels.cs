/*
 * Holds one contribution header (socio, exchange rate, deduction type and year) plus its
 * APORTACION_DETALLE rows, which stay null until assigned.
 */
using System.Collections.Generic;

namespace QuadeVan.Models.ViewModels
{
    public class AportacionViewModels
    {
        public int aportacion { get; set; }
        public int socio { get; set; }
        public decimal tipo_cambio { get; set; }
        public int tipo_deduccion { get; set; }
        public int anio { get; set; }
        public List<APORTACION_DETALLE> Detalle { get; set; }
    }
}
