using System.Web.Mvc;

namespace QuadeVan.Controllers
{
    /// <summary>
    /// Like Authorize, but a signed-in user without the role gets an access-denied answer instead of
    /// being sent back to the login page; an anonymous caller still goes to the login page.
    /// </summary>
    public class AccessDeniedAuthorizeAttribute : AuthorizeAttribute
    {
        protected override void HandleUnauthorizedRequest(AuthorizationContext filterContext)
        {
            if (filterContext.HttpContext.User.Identity.IsAuthenticated)
                filterContext.Result = new HttpStatusCodeResult(403, "Acceso denegado");
            else
                base.HandleUnauthorizedRequest(filterContext);
        }
    }
}
