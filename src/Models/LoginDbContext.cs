using Microsoft.AspNet.Identity.EntityFramework;

namespace QuadeVan.Models
{
    /// <summary>
    /// The sign-in users and roles (AspNet* tables), through the "LoginDbContext" connection string.
    /// </summary>
    public class LoginDbContext : IdentityDbContext<ApplicationUser>
    {
        public LoginDbContext()
            : base("LoginDbContext", throwIfV1Schema: false)
        {
        }

        public static LoginDbContext Create()
        {
            return new LoginDbContext();
        }
    }
}
