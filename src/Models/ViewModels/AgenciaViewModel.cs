/*
 * Holds the input for an agency form. Data-annotation attributes set the field labels and make the
 * name mandatory. The audit fields and the PERSONA collection have no attributes, so model
 * validation never checks them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models.ViewModels
{
    public class AgenciaViewModel
    {
        /// <summary>
        /// NOMBRE is the only required field, so a post that leaves it empty fails ModelState with
        /// the given message. An empty phone or address passes.
        /// </summary>
        [Display(Name = "Nombre")]
        [Required(ErrorMessage = "El nombre el requerido")]
        public string NOMBRE { get; set; }
        [Display(Name = "Telefono")]
        public string TELEFONO { get; set; }
        [Display(Name = "Direccion")]
        public string DIRECCION { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
        public virtual ICollection<PERSONA> PERSONA { get; set; }
    }
}
