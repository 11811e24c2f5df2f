/*
 * Two plain transfer classes with no attributes or logic. The first holds one row of a savings
 * lookup: ids, string period and payment date, and decimal totals. It also holds a list of the
 * second class, where each row gives per-loan cuota counts, interest, amortization, discounts and
 * a total. No validation runs on any of these values.
 */
using System.Collections.Generic;

namespace QuadeVan.Models.ViewModels
{
    public class AhorroConsultaViewModels
    {
        public string periodo { get; set; }
        public int socio { get; set; }
        public string nombres { get; set; }
        public string no_empleado { get; set; }
        public int ahorro { get; set; }
        public int id_ahorro { get; set; }
        public string tipo { get; set; }
        public decimal total_ahorros { get; set; }
        public decimal monto_extra { get; set; }
        public decimal cuota_Ahorro { get; set; }
        public decimal Retiro { get; set; }
        public decimal Aplicacion { get; set; }
        public decimal extra_aplicado { get; set; }
        public decimal prestamos { get; set; }
        public string agencia { get; set; }
        public decimal monto_aplicar { get; set; }
        /// <summary>
        /// This is a string, not a DateTime, so binding applies no date parsing or formatting to
        /// it.
        /// </summary>
        public string fecha_pago { get; set; }

        /// <summary>
        /// The list stays null until a caller assigns it, so code that loops over it must check for
        /// null first.
        /// </summary>
        public List<AhorroAplicacion> ahorrosaplicacion { get; set; }
    }
    public class AhorroAplicacion
    {
        public string PRESTAMO { get; set; }
        public string TIPO_PAGO { get; set; }
        public int CANT_CUOTAS { get; set; }
        public decimal REBAJA_INT { get; set; }
        public decimal INTERES { get; set; }
        public decimal TOTAL { get; set; }
        public decimal REBAJA_AMOR { get; set; }
        public decimal AMORTIZACION { get; set; }
    }
}
