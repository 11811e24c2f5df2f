// Stand-in for OWIN (Owin, Microsoft.Owin, Microsoft.Owin.Security, Microsoft.Owin.Host.SystemWeb,
// Microsoft.AspNet.Identity.Owin), which is not served here: a per-request context in HttpContext.Items whose objects come
// from factories registered at start, as app.CreatePerOwinContext does; sign-in keeps the user and roles in a
// protected ticket cookie, which OwinHttpModule turns back into the request's user.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    /// <summary>Holds the factories that each request's context uses.</summary>
    public class AppBuilder : IAppBuilder
    {
        public static readonly AppBuilder Current = new AppBuilder();
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public IDictionary<string, object> Properties { get { return properties; } }
    }

    public static class AppBuilderExtensions
    {
        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<T> createCallback) where T : class, IDisposable
        {
            return app.CreatePerOwinContext<T>((options, context) => createCallback());
        }

        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<IdentityFactoryOptions<T>, IOwinContext, T> createCallback) where T : class, IDisposable
        {
            app.Properties[OwinContextExtensions.KeyOf<T>()] = new Func<IOwinContext, object>(context => createCallback(new IdentityFactoryOptions<T>(), context));
            return app;
        }
    }
}

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IAuthenticationManager Authentication { get; }
        IDictionary<string, object> Environment { get; }
        T Get<T>(string key);
    }

    /// <summary>One request's objects: made on first use from the registered factory, disposed at the request's end.</summary>
    public class OwinContext : IOwinContext, IDisposable
    {
        private readonly Dictionary<string, object> environment = new Dictionary<string, object>();

        public OwinContext(HttpContextBase http)
        {
            Authentication = new CookieAuthenticationManager(http);
        }

        public IAuthenticationManager Authentication { get; private set; }
        public IDictionary<string, object> Environment { get { return environment; } }

        /// <summary>
        /// Makes the object on the first Get and caches it for the request, while OWIN's
        /// CreatePerOwinContext middleware makes it at the start of every request; an unregistered
        /// key gives default(T) in both.
        /// </summary>
        public T Get<T>(string key)
        {
            object value;
            if (!environment.TryGetValue(key, out value))
            {
                object factory;
                if (!global::Owin.AppBuilder.Current.Properties.TryGetValue(key, out factory)) return default(T);
                value = ((Func<IOwinContext, object>)factory)(this);
                environment[key] = value;
            }
            return (T)value;
        }

        public void Dispose()
        {
            foreach (var value in environment.Values)
                (value as IDisposable)?.Dispose();
            environment.Clear();
        }
    }
}

namespace Microsoft.Owin.Security
{
    /// <summary>
    /// Only IsPersistent here; the library's class also carries an expiry, a redirect URI and a
    /// dictionary of items.
    /// </summary>
    public class AuthenticationProperties
    {
        public bool IsPersistent { get; set; }
    }

    public interface IAuthenticationManager
    {
        void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities);
        void SignOut(params string[] authenticationTypes);
    }

    /// <summary>
    /// Signs in by issuing a ticket cookie with the identity's name, roles and expiry, protected with the machine key;
    /// the lifetime and the login page come from the forms section of system.web/authentication.
    /// </summary>
    public class CookieAuthenticationManager : IAuthenticationManager
    {
        public const string CookieName = ".AspNet.ApplicationCookie";
        private readonly HttpContextBase http;

        public CookieAuthenticationManager(HttpContextBase http)
        {
            this.http = http;
        }

        /// <summary>The signed-in user of a ticket cookie that is intact and not expired, else null.</summary>
        public static IPrincipal Read(HttpCookie cookie)
        {
            try
            {
                var ticket = Encoding.UTF8.GetString(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(cookie.Value), CookieName)).Split('\n');
                // An expired ticket gives no user, and a valid one is never renewed, unlike the
                // cookie middleware, whose sliding expiration is on by default.
                if (new DateTime(long.Parse(ticket[2], CultureInfo.InvariantCulture), DateTimeKind.Utc) < DateTime.UtcNow) return null;
                return new GenericPrincipal(new GenericIdentity(ticket[0], "ApplicationCookie"), ticket[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static FormsAuthenticationConfiguration Settings
        {
            get { return ((AuthenticationSection)WebConfigurationManager.GetSection("system.web/authentication")).Forms; }
        }

        public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
        {
            var identity = identities[0];
            // Only the first identity's name and roles are kept, while the cookie middleware
            // serializes every claim of its identity.
            var roles = string.Join(",", identity.FindAll(identity.RoleClaimType).Select(c => c.Value));
            var expires = DateTime.UtcNow.Add(Settings.Timeout);
            var ticket = string.Join("\n", identity.Name, roles, expires.Ticks.ToString(CultureInfo.InvariantCulture));
            var cookie = new HttpCookie(CookieName, HttpServerUtility.UrlTokenEncode(MachineKey.Protect(Encoding.UTF8.GetBytes(ticket), CookieName)))
                { HttpOnly = true, Path = "/" };
            if (properties.IsPersistent) cookie.Expires = expires.ToLocalTime();
            http.Response.Cookies.Add(cookie);
        }

        /// <summary>
        /// The authentication types are ignored and this one cookie is always cleared, while OWIN
        /// signs out only the named types.
        /// </summary>
        public void SignOut(params string[] authenticationTypes)
        {
            http.Response.Cookies.Add(new HttpCookie(CookieName, "") { Expires = DateTime.Now.AddYears(-1), HttpOnly = true, Path = "/" });
        }
    }
}

namespace Microsoft.Owin.Host.SystemWeb
{
    /// <summary>
    /// Plays the cookie middleware's part: gives each request the user and roles of its ticket cookie, sends an
    /// unauthorized (401) answer to the login page, and disposes the request's OWIN objects at its end.
    /// </summary>
    public class OwinHttpModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (sender, e) =>
            {
                var context = ((HttpApplication)sender).Context;
                var cookie = context.Request.Cookies[CookieAuthenticationManager.CookieName];
                var user = cookie == null || cookie.Value == "" ? null : CookieAuthenticationManager.Read(cookie);
                if (user != null)
                    context.User = user;
            };
            application.EndRequest += (sender, e) =>
            {
                var context = ((HttpApplication)sender).Context;
                (context.Items[HttpContextBaseExtensions.Key] as OwinContext)?.Dispose();
                if (context.Response.StatusCode == 401)
                    context.Response.Redirect(VirtualPathUtility.ToAbsolute(CookieAuthenticationManager.Settings.LoginUrl)
                        + "?ReturnUrl=" + HttpUtility.UrlEncode(context.Request.RawUrl), false);
            };
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.AspNet.Identity.Owin
{
    /// <summary>
    /// Empty here, while the library's options carry a data protection provider and a provider.
    /// </summary>
    public class IdentityFactoryOptions<T> where T : IDisposable
    {
    }

    public static class OwinContextExtensions
    {
        internal static string KeyOf<T>()
        {
            return "AspNet.Identity.Owin:" + typeof(T).AssemblyQualifiedName;
        }

        public static T Get<T>(this IOwinContext context)
        {
            return context.Get<T>(KeyOf<T>());
        }
    }
}

namespace System.Web
{
    public static class HttpContextBaseExtensions
    {
        internal const string Key = "owin.Context";

        public static IOwinContext GetOwinContext(this HttpContextBase context)
        {
            var owin = context.Items[Key] as OwinContext;
            if (owin == null)
            {
                owin = new OwinContext(context);
                context.Items[Key] = owin;
            }
            return owin;
        }
    }
}
