/*
 * Binds a member registration form. Attributes set the labels and mark which personal, banking,
 * salary and agency fields are mandatory, and the cédula format is checked by regex. A second
 * group of LEGADO fields holds a single beneficiary entry without validation. Two BENEFICIARIOS
 * lists carry the rows already collected, and they stay null until assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models.ViewModels
{
    public class BeneficiariosViewModel
    {
        [Display(Name = "No Empleado")]
        [Required(ErrorMessage = "El No de empleado es obligatorio")]
        public string NO_EMPLEADO { get; set; }
        /// <summary>
        /// Required rejects an empty value, because the regex on its own lets empty input through.
        /// The regex must match the whole value: three digits, a dash, six digits, a dash, four
        /// digits and one letter. For example, 123-456789-0123A passes, but 1234567890123A fails
        /// because it has no dashes.
        /// </summary>
        [Display(Name = "Cédula")]
        [Required(ErrorMessage = "La cedula es obligatorio")]
        [RegularExpression(@"[0-9]{3}-[0-9]{6}-[0-9]{4}[A-Za-z]", ErrorMessage = "El formato de la Cedula no es correcto.")]
        public string CEDULA { get; set; }
        [Display(Name = "Nombres")]
        [Required(ErrorMessage = "El Nombre completo es obligatorio")]
        public string NOMBRES { get; set; }
        [Display(Name = "Estado")]
        [Required(ErrorMessage = "El estado es obligatorio")]
        public string ESTADO { get; set; }
        [Display(Name = "Sexo")]
        [Required(ErrorMessage = "El sexo es obligatorio")]
        public string SEXO { get; set; }
        /// <summary>
        /// DateTime cannot be null, so a missing value binds as DateTime.MinValue and does not
        /// trigger this Required message.
        /// </summary>
        [Display(Name = "Fecha Ingreso")]
        [Required(ErrorMessage = "La fecha es obligatorio")]
        public DateTime FECHA_INGRESO { get; set; }
        [Display(Name = "Cta Bancaria")]
        [Required(ErrorMessage = "La cuenta bancaria es obligatoria")]
        public string CUENTA_BANCARIA { get; set; }
        /// <summary>
        /// Required never rejects a decimal, so a cuota or salary of 0 passes validation. Any
        /// positive-amount rule has to be enforced elsewhere.
        /// </summary>
        [Display(Name = "Cuota de Ahorro")]
        [Required(ErrorMessage = "La cuota de ahorro es obligatoria")]
        public decimal CUOTA_AHORRO { get; set; }

        [Display(Name = "Salario")]
        [Required(ErrorMessage = "El salario es obligatorio")]
        public decimal SALARIO { get; set; }
        [Display(Name = "Dirección")]
        public string DIRECCION { get; set; }
        /// <summary>
        /// DEPARTAMENTO, MUNICIPIO, TIPO_PAGO and PROFESION are unvalidated ints, so an unselected
        /// dropdown binds as 0.
        /// </summary>
        [Display(Name = "Departamento")]
        public int DEPARTAMENTO { get; set; }
        [Display(Name = "Municipio")]
        public int MUNICIPIO { get; set; }
        [Display(Name = "Celular")]
        public string CELULAR { get; set; }
        [Display(Name = "Periodo de Ingreso")]
        public string PERIODO_INGRESO { get; set; }
        [Display(Name = "Telefono")]
        public string TELEFONO { get; set; }
        [Display(Name = "Estado Civil")]
        public string ESTADO_CIVIL { get; set; }
        [Display(Name = "Tipo de Pago")]
        public int TIPO_PAGO { get; set; }

        [Display(Name = "Profesion")]
        public int PROFESION { get; set; }
        public string PROFESIONDESC { get; set; }
        public string TIPO_PAGODESC { get; set; }
        /// <summary>
        /// Required on an int always passes, so an agency id of 0 is accepted.
        /// </summary>
        [Display(Name = "Agencia")]
        [Required(ErrorMessage = "La agencia es obligatoria")]
        public int AGENCIA { get; set; }
        public string AGENCIADESC { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_CREACION { get; set; }
        /// <summary>
        /// This has the same label as CEDULA but no regex, so any format is accepted here.
        /// </summary>
        [Display(Name = "Cédula")]
        public string CEDULA_LEGADO { get; set; }
        /// <summary>
        /// This is non-nullable and not required, so leaving it blank gives DateTime.MinValue.
        /// </summary>
        [Display(Name = "Fecha de Nacimiento")]
        public DateTime FECHA_NAC_LEGADO { get; set; }
        [Display(Name = "Nombre y Apellidos")]
        public string NOMBRE_LEGADO { get; set; }
        [Display(Name = "Tipo de Beneficiario")]
        public int TIPO_BENE_LEGADO { get; set; }
        [Display(Name = "Dirección")]
        public string DIRECCION_LEGADO { get; set; }
        [Display(Name = "Parentesco")]
        public int PARENTESCO_LEGADO { get; set; }
        /// <summary>
        /// The two lists have the same element type. Which one holds a row is the only thing that
        /// separates the two groups.
        /// </summary>
        public List<BENEFICIARIOS> Beneficiario { get; set; }
        public List<BENEFICIARIOS> BeneficiarioFuneral { get; set; }
    }
}
