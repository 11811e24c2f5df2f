/*
 * Binds a liquidation form for one socio: identity fields, the baja date, user and motive, the
 * last pay period, and pending, legal-document and credit-note amounts.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models.ViewModels
{
    public class LiquidarViewModel
    {
        [Display(Name = "No Empleado")]
        public string NO_EMPLEADO { get; set; }
        /// <summary>
        /// The regex has no Required next to it, so an empty cédula passes. A non-empty one must
        /// fully match the pattern, for example 123-456789-0123A.
        /// </summary>
        [Display(Name = "Cédula")]
        [RegularExpression(@"[0-9]{3}-[0-9]{6}-[0-9]{4}[A-Za-z]", ErrorMessage = "El formato de la Cedula no es correcto.")]
        public string CEDULA { get; set; }
        [Display(Name = "Nombres")]
        public string NOMBRES { get; set; }
        /// <summary>
        /// Required on an int never fails, so a socio of 0 binds without an error.
        /// </summary>
        [Required(ErrorMessage = "El numero de socio es obligatorio")]
        [Display(Name = "No. Socio")]
        public int SOCIO { get; set; }
        public int TIPO_PAGO { get; set; }
        public int liquidacion_id { get; set; }
        /// <summary>
        /// This has no Required, so an unset value becomes DateTime.MinValue.
        /// </summary>
        [Display(Name = "Fecha de Baja")]
        public DateTime FECHA_BAJA { get; set; }
        public string USUARIO_BAJA { get; set; }
        [Display(Name = "Motivo")]
        public string MOTIVO_BAJA { get; set; }
        /// <summary>
        /// The last pay period is kept twice: as a string here and as the DateTime FECHA_ULTIMOPP.
        /// Nothing keeps the two in sync.
        /// </summary>
        [Display(Name = "Ultimo PP")]
        public string ULTIMO_PP { get; set; }
        public decimal SALDO_PENDIENTE { get; set; }
        [Display(Name = "Pago Documento Legal")]
        public decimal DOCTO_LEGAL { get; set; }
        [Display(Name = "N/C")]
        public decimal NOTA_CREDITO { get; set; }
        /// <summary>
        /// Despite its name, this field is a string and is labelled as a note.
        /// </summary>
        [Display(Name = "Nota")]
        public string FECHA_RECUEPRACION { get; set; }
        [Display(Name = "Fecha último PP")]
        public DateTime FECHA_ULTIMOPP { get; set; }
    }
}
