/*
 * Base class that gives deriving entities an integer key plus creation and modification audit
 * fields, with attributes that set labels, length limits and required checks.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models
{
    public class AbstractEntity
    {
        [Display(Name = "Id")]
        public int ID { get; set; }
        [Display(Name = "Usuario Creación")]
        [StringLength(50)]
        [Required]
        public string USUARIO_CREACION { get; set; }
        /// <summary>
        /// FECHA_CREACION is nullable yet Required, so it can hold null but then fails model
        /// validation.
        /// </summary>
        [Required]
        [Display(Name = "Fecha Creación")]
        public DateTime? FECHA_CREACION { get; set; }
        [StringLength(50)]
        [Display(Name = "Usuario Modificación")]
        public string USUARIO_MODIFICACION { get; set; }
        [Display(Name = "Fecha Modificación")]
        public DateTime? FECHA_MODIFICACION { get; set; }
    }
}
