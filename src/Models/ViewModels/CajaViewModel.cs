/*
 * Carries one cash transaction through the caja screens. It has header data (fondo, exchange rate,
 * socio, amounts in two currencies, deposit and concepto), loan and contribution cuota fields, and
 * funeral-aid fields. It also holds lists of detail, savings, application, funeral and
 * denomination rows. No member computes anything: totals and conversions must already be set in
 * the values that bind here. Many fields are nullable, so one model can serve any of these
 * transaction kinds while the others stay empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models.ViewModels
{
    public class CajaViewModel
    {
        [Display(Name = "Transacción")]
        public int transaccion { get; set; }
        [Display(Name = "Fondo")]
        public int fondo { get; set; }
        [Display(Name = "T/C")]
        public decimal tc { get; set; }
        /// <summary>
        /// This is nullable, so a transaction with no socio binds as null, not 0.
        /// </summary>
        [Display(Name = "Socio")]
        public int? socio { get; set; }
        [Display(Name = "No Empleado")]
        public string empleado { get; set; }
        [Display(Name = "Nombres y Apellidos")]
        public string nombres { get; set; }
        [Display(Name = "Dólar")]
        public decimal monto_dolar { get; set; }
        [Display(Name = "Córdoba")]
        public decimal monto_cordoba { get; set; }
        [Display(Name = "Cambio")]
        public decimal cambio { get; set; }
        [Display(Name = "No. Depósito")]
        public string minuta { get; set; }
        [Display(Name = "Fecha Depósito")]
        public DateTime? fecha_minuta { get; set; }
        public DateTime? fecha_recepcion { get; set; }
        [Display(Name = "Concepto")]
        public string concepto { get; set; }
        /// <summary>
        /// This is a string, not a bool, so callers must agree on which text values count as
        /// annulled.
        /// </summary>
        public string anulada { get; set; }
        public string usuario_creacion { get; set; }
        public DateTime fecha_creacion { get; set; }
        public string tipo { get; set; }
        [Display(Name = "Consecutivo")]
        public string consecutivo { get; set; }
        /// <summary>
        /// This is a string labelled as the comprobante number, apart from the int transaccion
        /// field.
        /// </summary>
        [Display(Name = "No. Comprobante")]
        public string ID { get; set; }
        /// <summary>
        /// Unlike fecha_minuta and fecha_recepcion, this date is not nullable and defaults to
        /// DateTime.MinValue when unset.
        /// </summary>
        public DateTime fecha_transaccion { get; set; }
        public int? prestamo { get; set; }
        public string Pago { get; set; }
        public string FormaPago { get; set; }
        [Display(Name = "Cantidad de Cuotas")]
        public int? cant_cuotas { get; set; }
        [Display(Name = "Monto de Cuotas")]
        public decimal? monto_cuotas { get; set; }
        /// <summary>
        /// Nothing here multiplies cant_cuotas by monto_cuotas. The total stays null unless it is
        /// posted or assigned. For example, 3 cuotas of 100 leave it null until a caller sets 300.
        /// </summary>
        [Display(Name = "Total")]
        public decimal? total_monto_cuotas { get; set; }
        public int? aportacion { get; set; }
        [Display(Name = "Cant. C/Aportacion")]
        public int? cant_cuotas_aportacion { get; set; }
        [Display(Name = "Monto de Cuotas/Apor")]
        public decimal? monto_cuotas_aportacion { get; set; }
        public string Pago_aportacion { get; set; }
        [Display(Name = "Periodo")]
        public string periodesc_funeral { get; set; }
        [Display(Name = "Socio/Ocurrencia")]
        public int? socio_ocurrencia { get; set; }
        public string nombresocio_ocurrencia { get; set; }
        public decimal? tipo_cambio_funeral { get; set; }
        /// <summary>
        /// With ApplyFormatInEditMode, edit inputs also use N formatting, so 1234.5 appears with
        /// group separators and two decimals in the current culture, and the binder must parse that
        /// text back.
        /// </summary>
        [Display(Name = "Monto de la Ayuda funeral")]
        [DisplayFormat(DataFormatString = "{0:N}", ApplyFormatInEditMode = true)]
        public decimal? monto_funeral { get; set; }
        [Display(Name = "Nombre Fallecido")]
        public string nombre_fallecido { get; set; }
        [Display(Name = "Parentesco")]
        public int? parentesco { get; set; }
        public string ParentescoDesc { get; set; }
        [Display(Name = "Fecha Fallecimiento")]
        public DateTime? fecha_ocurrencia { get; set; }
        /// <summary>
        /// Four nullable decimals with no attributes. They bind only when the form posts fields
        /// with these exact names.
        /// </summary>
        public decimal? cantR { get; set; }
        public decimal? cantRD { get; set; }
        public decimal? cantE { get; set; }
        public decimal? cantED { get; set; }
        
        public List<CAJA_DETALLE> Caja_Detalles { get; set; }
        public List<AHORRO_DETALLE> Ahorro_Detalle { get; set; }
        public List<APLICACION_AHORRO> Aplicacion_Ahorro { get; set; }
        public List<AYUDA_FUNERAL> helpfuneral { get; set; }
        /// <summary>
        /// Both denomination lists use DENOMINACION_CAJA. Which list holds a row is the only thing
        /// that tells the two groups apart.
        /// </summary>
        public List<DENOMINACION_CAJA> Denominaciones_Recibidas { get; set; }
        public List<DENOMINACION_CAJA> Denominaciones_Entregadas { get; set; }
    }
}
