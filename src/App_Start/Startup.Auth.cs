using Owin;
using QuadeVan.Models;

namespace QuadeVan
{
    public class Startup
    {
        /// <summary>
        /// One sign-in context and one role manager per request.
        /// </summary>
        public void ConfigureAuth(IAppBuilder app)
        {
            app.CreatePerOwinContext(LoginDbContext.Create);
            app.CreatePerOwinContext<ApplicationRoleManager>(ApplicationRoleManager.Create);
        }
    }
}
