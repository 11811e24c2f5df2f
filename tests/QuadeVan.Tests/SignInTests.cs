/*
 * Covers sign-in through AccountController and role checks on a protected controller, all driven
 * by the Mvc helper. Successful logins are verified by decoding the application cookie the helper
 * keeps, and refused ones by the model-level error and the absence of that cookie.
 */
using System.Linq;
using System.Security.Principal;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using QuadeVan.Controllers;
using QuadeVan.Models;
using Xunit;

namespace QuadeVan.Tests
{
    public class SignInTests
    {
        [Fact]
        public void Login_signs_in_with_the_roles_and_LogOff_signs_out()
        {
            // The form values and the ReturnUrl query are posted as an anonymous caller, as a
            // fresh visitor would be.
            var result = Mvc.Post<AccountController>("Login", new { UserName = "admin", Password = "Admin.2026" }, new { ReturnUrl = "/Profesions" }, Mvc.Anonymous);

            Assert.Equal("/Profesions", ((RedirectResult)result).Url);
            // The cookie is decoded to check that the identity carries the name and the
            // Administrador role.
            var user = Microsoft.Owin.Security.CookieAuthenticationManager.Read(Mvc.Cookies[".AspNet.ApplicationCookie"]);
            Assert.Equal("admin", user.Identity.Name);
            Assert.True(user.IsInRole("Administrador"));

            // LogOff is posted without a user argument, so it runs as the helper's default caller;
            // signing out leaves the cookie with an empty value.
            Mvc.Post<AccountController>("LogOff");
            Assert.Equal("", Mvc.Cookies[".AspNet.ApplicationCookie"].Value);
        }

        [Fact]
        public void Login_refuses_a_wrong_password_and_an_inactive_user()
        {
            using (var db = new LoginDbContext())
            {
                // The password is hashed with the same PasswordHasher the login checks against, so
                // the later refusal can only come from isActive being false.
                db.Users.Add(new ApplicationUser { UserName = "inactivo", Name = "Inactivo", isActive = false, PasswordHash = new PasswordHasher().HashPassword("Clave.2026") });
                db.SaveChanges();
            }

            var wrong = (ViewResult)Mvc.Post<AccountController>("Login", new { UserName = "admin", Password = "otra" }, user: Mvc.Anonymous);
            var inactive = (ViewResult)Mvc.Post<AccountController>("Login", new { UserName = "inactivo", Password = "Clave.2026" }, user: Mvc.Anonymous);

            // Errors keyed by the empty string are model-level, not tied to a field, and each case
            // expects exactly one.
            Assert.Equal("Usuario o contraseña incorrectos.", wrong.ViewData.ModelState[""].Errors.Single().ErrorMessage);
            Assert.Equal("El usuario está inactivo.", inactive.ViewData.ModelState[""].Errors.Single().ErrorMessage);
            // A refused login issues no application cookie at all.
            Assert.Null(Mvc.Cookies[".AspNet.ApplicationCookie"]);
        }

        [Fact]
        public void Controllers_refuse_an_anonymous_caller_and_a_user_without_the_role()
        {
            // This principal has only the Cajero role, so it is authenticated but not in the role
            // the controller requires.
            var cajero = new GenericPrincipal(new GenericIdentity("cajero"), new[] { "Cajero" });

            // An anonymous caller gets a 401 result, while an authenticated caller without the
            // role gets 403.
            Assert.IsType<HttpUnauthorizedResult>(Mvc.Get<TipoCambioController>("Index", user: Mvc.Anonymous));
            Assert.Equal(403, ((HttpStatusCodeResult)Mvc.Get<TipoCambioController>("Index", user: cajero)).StatusCode);
        }
    }
}
