/*
 * Holds a loan availability check for one socio: identity, salary and savings cuota, current and
 * remaining loan counts and amounts, the computed lendable amount, fiador data, the requested loan
 * terms, and PRESTAMO_DETALLE_TEMP rows. DisplayFormat marks some amounts for N display. No member
 * derives any value, so every figure must be set by the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models.ViewModels
{
    public class DisponibilidadViewModel
    {
        public int Socio { get; set; }

        public string nombre { get; set; }
        public string cedula { get; set; }
        public string empleado { get; set; }
        /// <summary>
        /// DisplayFormat here has no ApplyFormatInEditMode, so N formatting (group separators, two
        /// decimals) applies only in display templates. Edit inputs show the raw value.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:N}")]
        public decimal Salario { get; set; }
        [DisplayFormat(DataFormatString = "{0:N}")]
        public decimal Cuota_Ahorro { get; set; }

        public int TipoPrestamo { get; set; }
        public int TipoPago { get; set; }

        public string derecho { get; set; }
        [DisplayFormat(DataFormatString = "{0:N}")]
        public decimal Ahorros { get; set; }
        /// <summary>
        /// The loan counts are stored as decimal, not int, next to their amount fields.
        /// </summary>
        public decimal CantPrestamos { get; set; }
        [DisplayFormat(DataFormatString = "{0:N}")]
        public decimal MontoPrestamo { get; set; }
        public decimal CantPrestamosRes { get; set; }
        [DisplayFormat(DataFormatString = "{0:N}")]
        public decimal MontoPrestamoRest { get; set; }
        [DisplayFormat(DataFormatString = "{0:N}")]
        public decimal MontoaPrestar { get; set; }
        /// <summary>
        /// This amount has no DisplayFormat, unlike MontoaPrestar, so it renders with default
        /// decimal formatting.
        /// </summary>
        public decimal disponibilidad40 { get; set; }
        public string periodo { get; set; }
        public string periodo_desc { get; set; }
        /// <summary>
        /// This is non-nullable and defaults to DateTime.MinValue when unset.
        /// </summary>
        public System.DateTime fecha_pago { get; set; }
        public int fiador { get; set; }
        public int TIPO_DEDUCCION { get; set; }
        public string nombre_fiador { get; set; }
        public string cedula_fiador { get; set; }
        public string razon_fiador { get; set; }
        public decimal Monto_solicitado { get; set; }
        public decimal intereses { get; set; }
        public decimal total_solicitado { get; set; }
        public int plazo { get; set; }
        public int cant_cuota { get; set; }
        [DisplayFormat(DataFormatString = "{0:N}")]
        public decimal cuota { get; set; }
        public decimal Aportaciones { get; set; }
        /// <summary>
        /// The list stays null until assigned.
        /// </summary>
        public List<PRESTAMO_DETALLE_TEMP> Detalle { get; set; }
        [DisplayFormat(DataFormatString = "{0:N}")]
        public decimal capacidad_pago {get;set;}
    }
}
