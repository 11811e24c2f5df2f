/*
 * View models for the account pages, each holding only the fields one form posts or shows; data
 * annotations set the labels and make Required fields fail validation when left empty.
 */
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models
{
    public class ExternalLoginConfirmationViewModel
    {
        [Required]
        [Display(Name = "Correo electrónico")]
        public string Email { get; set; }
    }
    public class ExternalLoginListViewModel
    {
        public string ReturnUrl { get; set; }
    }

    public class ForgotViewModel
    {
        [Required]
        [Display(Name = "Correo electrónico")]
        public string Email { get; set; }
    }

    public class LoginViewModel
    {
        [Required]
        [Display(Name = "Usuario")]
        public string UserName { get; set; }

        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Contraseña")]
        public string Password { get; set; }

        [Display(Name = "¿Recordar cuenta?")]
        public bool RememberMe { get; set; }
    }

    public class RoleViewModel
    {
        public RoleViewModel()
        {
        }

        /// <summary>
        /// Copies Id and Name from an existing role, for example to fill an edit form; a null role
        /// throws when its Id is read.
        /// </summary>
        public RoleViewModel(ApplicationRole role)
        {
            Id = role.Id;
            Name = role.Name;
        }

        public string Id { get; set; }

        [Required]
        [Display(Name = "Rol")]
        public string Name { get; set; }
    }

}
