/*
 * View models for the account management pages, pairing display-only user data with a set-password
 * form whose rules come from data annotations.
 */
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models
{
    public class IndexViewModel
    {
        [Display(Name = "Usuario")]
        public string UserName { get; set; }
        public string Name { get; set; }
        public string RoleName { get; set; }
        public bool isActive { get; set; }
        public bool HasPassword { get; set; }
    }

    public class FactorViewModel
    {
        public string Purpose { get; set; }
    }

    public class SetPasswordViewModel
    {
        [Required]
        [StringLength(100, ErrorMessage = "{0} debe tener al menos {2} caracteres de longitud.", MinimumLength = 6)]
        [DataType(DataType.Password)]
        [Display(Name = "Contraseña nueva")]
        public string NewPassword { get; set; }

        [DataType(DataType.Password)]
        [Display(Name = "Confirme la contraseña nueva")]
        [Compare("NewPassword", ErrorMessage = "La contraseña nueva y la contraseña de confirmación no coinciden.")]
        public string ConfirmPassword { get; set; }
    }
}
