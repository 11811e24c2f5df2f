/*
 * Registers the routes at start, with TipoCambio/Index as the default for an empty path and .axd
 * handler paths ignored, then runs the authentication setup.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Owin;

namespace QuadeVan
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "TipoCambio", action = "Index", id = UrlParameter.Optional });
            new Startup().ConfigureAuth(AppBuilder.Current);
        }
    }
}
