/*
 * Signs users in and out through ASP.NET Identity and OWIN cookie authentication. Login builds a
 * UserManager over the request's LoginDbContext and checks the password and the user's isActive
 * flag. It then signs in a claims identity and redirects to a local returnUrl or to
 * TipoCambio/Index. LogOff clears the "ApplicationCookie" scheme and goes back to the login form.
 */
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using QuadeVan.Models;

namespace QuadeVan.Controllers
{
    public class AccountController : Controller
    {
        private UserManager<ApplicationUser> UserManager
        {
            // Builds a new manager on every read, so Login reads it once into a local and uses
            // that one instance for FindAsync and for the identity.
            get { return new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(HttpContext.GetOwinContext().Get<LoginDbContext>())); }
        }

        // GET: /Account/Login
        public ActionResult Login(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        // POST: /Account/Login
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> Login(LoginViewModel model, string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            if (!ModelState.IsValid)
                return View(model);

            var manager = UserManager;
            var user = await manager.FindAsync(model.UserName, model.Password);
            // A wrong password and an inactive account get different messages, and neither one
            // issues a cookie.
            if (user == null || !user.isActive)
            {
                ModelState.AddModelError("", user == null ? "Usuario o contraseña incorrectos." : "El usuario está inactivo.");
                return View(model);
            }
            HttpContext.GetOwinContext().Authentication.SignIn(new AuthenticationProperties { IsPersistent = model.RememberMe },
                await user.GenerateUserIdentityAsync(manager));
            // IsLocalUrl is false for a null, empty or absolute URL, so each of those falls
            // through to the default page.
            if (Url.IsLocalUrl(returnUrl))
                return Redirect(returnUrl);
            return RedirectToAction("Index", "TipoCambio");
        }

        // POST: /Account/LogOff
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LogOff()
        {
            HttpContext.GetOwinContext().Authentication.SignOut("ApplicationCookie");
            return RedirectToAction("Login");
        }
    }
}
