/*
 * Carries a loan request between controller and view. The socio and the FIADOR each come with a
 * numeric id, a cedula, a name, an employee number and a SOLPED flag, followed by the loan terms.
 * Display attributes set the form labels, so CEDULA_SOCIO and CEDULA_FIADOR both show as Cedula.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models.ViewModels
{
    public class SolicitudViewModel
    {
        /// <summary>
        /// Has no Display attribute, so any generated label uses the property name itself.
        /// </summary>
        public int ID_PRESTAMO { get; set; }
        [Display(Name = "Socio")]
        public int SOCIO { get; set; }
        [Display(Name = "Cedula")]
        public string CEDULA_SOCIO { get; set; }
        [Display(Name = "Nombre y Apellidos")]
        public string NOMBRE_SOCIO { get; set; }
        [Display(Name = "No Empleado")]
        public string NO_EMPLEADO { get; set; }
        public bool SOLPED_SOCIO { get; set; }

        [Display(Name = "Tipo de Pago")]
        public int TIPO_PAGO { get; set; }        

        [Display(Name = "Fiador")]
        public int FIADOR { get; set; }
        [Display(Name = "Cedula")]
        public string CEDULA_FIADOR { get; set; }
        [Display(Name = "Nombres y Apellidos")]
        public string NOMBRE_FIADOR { get; set; }
        [Display(Name = "No Empleado")]
        public string NO_EMPLEADO_FIADOR { get; set; }
        public bool SOLPED_FIADOR { get; set; }

        
        [Display(Name = "Tipo de Prestamo")]
        public int TIPO_PRESTAMO { get; set; }
        /// <summary>
        /// Text paired with the numeric TIPO_PRESTAMO, as MONEDA_DESC and REFERENCIA_DESC are
        /// paired with MONEDA and REFERENCIA; these description fields carry no Display label.
        /// </summary>
        public string TIPOPRESTAMO_DESC { get; set; }

        [Display(Name = "Fecha Solicitud")]
        public DateTime FECHA_SOLICITUD { get; set; }
        [Display(Name = "Monto")]
        public decimal MONTO { get; set; }

        [Display(Name = "Moneda")]
        public int MONEDA { get; set; }
        public string MONEDA_DESC { get; set; }

        [Display(Name = "Plazo")]
        public decimal PLAZO { get; set; }
        
        [Display(Name = "Razon")]
        public string RAZON { get; set; }

        [Display(Name = "Referencia")]
        public int REFERENCIA { get; set; }
        public string REFERENCIA_DESC { get; set; }

        [Display(Name = "Estado")]
        public int ESTADO { get; set; }

        [Display(Name = "Periodo")]
        public string PERIODO { get; set; }

    }
}
