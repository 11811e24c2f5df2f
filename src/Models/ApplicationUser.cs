/*
 * Identity user extended with a name and an active flag, plus a helper that builds its claims
 * identity.
 */
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;

namespace QuadeVan.Models
{
    public class ApplicationUser :IdentityUser
    {
        public string Name { get; set; }
        public bool isActive { get; set; }
        public async Task<ClaimsIdentity> GenerateUserIdentityAsync(UserManager<ApplicationUser> manager)
        {
            // The identity's authentication type must match the cookie middleware's type, or
            // sign-in will not use it.
            var userIdentity = await manager.CreateIdentityAsync(this, "ApplicationCookie");
            return userIdentity;
        }
    }
}
