/*
 * Identity role entity whose string constructor passes the role name to IdentityRole.
 */
using Microsoft.AspNet.Identity.EntityFramework;

namespace QuadeVan.Models
{
    public class ApplicationRole : IdentityRole
    {
        public ApplicationRole() { }

        public ApplicationRole(string roleName)
            : base(roleName)
        {
        }
    }
}
