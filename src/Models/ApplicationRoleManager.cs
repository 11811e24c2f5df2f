/*
 * Role manager for ApplicationRole whose store works through the LoginDbContext already held in
 * the request's OWIN context.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;

namespace QuadeVan.Models
{
    public class ApplicationRoleManager : RoleManager<ApplicationRole>
    {
        public ApplicationRoleManager(RoleStore<ApplicationRole> store)
            : base(store)
        {
        }

        /// <summary>
        /// One per request, over that request's LoginDbContext.
        /// </summary>
        public static ApplicationRoleManager Create(IdentityFactoryOptions<ApplicationRoleManager> options, IOwinContext context)
        {
            // Fetches the instance put there by the earlier
            // CreatePerOwinContext(LoginDbContext.Create) registration, so role changes share that
            // request's context.
            return new ApplicationRoleManager(new RoleStore<ApplicationRole>(context.Get<LoginDbContext>()));
        }
    }
}
