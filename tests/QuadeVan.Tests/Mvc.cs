/*
 * Lets tests call a controller action in-process and look at what it returned. Get and Post turn
 * anonymous objects into query and form collections. Run then builds a request from the nested
 * Context, Request and Response classes, sets the route values and executes a new controller
 * through its asynchronous interface. The controller is given a CapturingInvoker, which strips the
 * anti-forgery filter and keeps the ActionResult, so Run can return it. Json then reads the data
 * of a JsonResult. The response cookies are kept per thread in Cookies, and each Run replaces
 * them.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Async;
using System.Web.Routing;
using Newtonsoft.Json.Linq;

namespace QuadeVan.Tests
{
    /// <summary>
    /// Runs a controller action the way MVC does (IAsyncController.BeginExecute: authorization filters,
    /// action selection by verb, model binding from the form and query values) and hands back the
    /// action's result instead of executing it. MVC's anti-forgery check is left out: it needs a request that only
    /// the web server makes (it is tried against the running program).
    /// </summary>
    public static class Mvc
    {
        /// <summary>
        /// Admin is the default user of Get and Post. A GenericIdentity with a name and an
        /// authentication type counts as authenticated, and IsInRole sees the single role
        /// "Administrador". Its name "admin" is what actions record as the acting user.
        /// </summary>
        public static readonly IPrincipal Admin = new GenericPrincipal(new GenericIdentity("admin", "Forms"), new[] { "Administrador" });
        /// <summary>
        /// The empty name makes this GenericIdentity unauthenticated, so [Authorize] filters reject
        /// requests run with it.
        /// </summary>
        public static readonly IPrincipal Anonymous = new GenericPrincipal(new GenericIdentity(""), new string[0]);
        /// <summary>The response cookies of this thread's last request.</summary>
        [ThreadStatic]
        public static HttpCookieCollection Cookies;

        /// <summary>
        /// Runs once per application domain, before the class is first used, so the program's
        /// authentication setup exists before any action runs.
        /// </summary>
        static Mvc()
        {
            new Startup().ConfigureAuth(Owin.AppBuilder.Current);
        }

        public static ActionResult Get<T>(string action, object query = null, IPrincipal user = null) where T : Controller, new()
        {
            // A GET carries no form values, and the user falls back to Admin.
            return Run<T>("GET", action, Values(query), new NameValueCollection(), user ?? Admin);
        }

        public static ActionResult Post<T>(string action, object form = null, object query = null, IPrincipal user = null) where T : Controller, new()
        {
            // Form and query are kept separate, so a POST can put its parameters in the query
            // string with an empty form, as the Delete test does.
            return Run<T>("POST", action, Values(query), Values(form), user ?? Admin);
        }

        /// <summary>Whether the POST action of that name also demands the anti-forgery token, which Run leaves out.</summary>
        public static bool PostConToken<T>(string action) where T : Controller
        {
            // Only attributes declared directly on the method count, because inherit is false. Any
            // overload with that name can match.
            return typeof(T).GetMethods().Any(m => m.Name == action && m.IsDefined(typeof(HttpPostAttribute), false)
                && m.IsDefined(typeof(ValidateAntiForgeryTokenAttribute), false));
        }

        /// <summary>The data of a JSON action result.</summary>
        public static JObject Json(ActionResult result)
        {
            // Throws InvalidCastException when the action returned anything other than a
            // JsonResult. Serialising the data, which is often an anonymous object, lets tests
            // index it by property name, e.g. r["success"].
            return JObject.FromObject(((JsonResult)result).Data);
        }

        public static ActionResult Run<T>(string verb, string action, NameValueCollection query, NameValueCollection form, IPrincipal user) where T : Controller, new()
        {
            var routeData = new RouteData();
            // MVC's controller route value is the class name without the Controller suffix; for
            // example, PeriodoController becomes Periodo.
            routeData.Values["controller"] = typeof(T).Name.Replace("Controller", "");
            routeData.Values["action"] = action;
            var http = new Context(new Request(verb, query, form), user);
            // Cookies is set before the action runs, so after Run returns it holds the cookies
            // this response collected. A later Run on the same thread replaces it.
            Cookies = http.Response.Cookies;
            var invoker = new CapturingInvoker();
            // Each call gets a new controller, which is disposed at the end. Setting ActionInvoker
            // to the capturing invoker is what keeps the result from being executed.
            using (var controller = new T { ActionInvoker = invoker })
            {
                IAsyncController asyncController = controller;
                // BeginExecute runs authorization, action selection and binding, and EndExecute
                // waits for them to finish, so the call is synchronous. An unknown action throws
                // from here instead of returning a result.
                asyncController.EndExecute(asyncController.BeginExecute(new RequestContext(http, routeData), null, null));
                // This also holds a result set by an authorization filter, e.g.
                // HttpUnauthorizedResult for the Anonymous user, because MVC hands that result to
                // InvokeActionResult as well.
                return invoker.Result;
            }
        }

        private static NameValueCollection Values(object values)
        {
            var collection = new NameValueCollection();
            // No object gives an empty collection, never null, so Form and QueryString can always
            // be read.
            if (values == null) return collection;
            foreach (var p in values.GetType().GetProperties())
            {
                var value = p.GetValue(values);
                // Dates use a fixed invariant format, e.g. 2081-01-14 00:00:00. Other values
                // become invariant text, so 10000m becomes "10000" and a null property becomes an
                // empty string.
                collection[p.Name] = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return collection;
        }

        private class CapturingInvoker : AsyncControllerActionInvoker
        {
            public ActionResult Result;

            protected override FilterInfo GetFilters(ControllerContext controllerContext, ActionDescriptor actionDescriptor)
            {
                var filters = base.GetFilters(controllerContext, actionDescriptor);
                // ToList copies the matches first, so removing them from AuthorizationFilters does
                // not change the sequence being enumerated.
                foreach (var antiForgery in filters.AuthorizationFilters.OfType<ValidateAntiForgeryTokenAttribute>().ToList())
                    filters.AuthorizationFilters.Remove(antiForgery);
                return filters;
            }

            protected override void InvokeActionResult(ControllerContext controllerContext, ActionResult actionResult)
            {
                // Storing the result instead of calling ExecuteResult means no view is rendered
                // and nothing is written. A ViewResult comes back with its Model for the test to
                // read.
                Result = actionResult;
            }
        }

        /// <summary>
        /// Covers just enough of HttpContextBase for the MVC pipeline. Items is a new table per
        /// request, and Session is null, so an action that reads the session gets null.
        /// </summary>
        private class Context : HttpContextBase
        {
            private readonly HttpRequestBase request;
            private readonly HttpResponseBase response = new Response();
            private readonly IDictionary items = new Hashtable();

            public Context(HttpRequestBase request, IPrincipal user)
            {
                this.request = request;
                User = user;
            }

            public override HttpRequestBase Request { get { return request; } }
            public override HttpResponseBase Response { get { return response; } }
            public override IDictionary Items { get { return items; } }
            public override IPrincipal User { get; set; }
            public override HttpSessionStateBase Session { get { return null; } }
        }

        private class Request : HttpRequestBase
        {
            private readonly string verb;
            private readonly NameValueCollection query, form;
            private readonly NameValueCollection headers = new NameValueCollection();

            public Request(string verb, NameValueCollection query, NameValueCollection form)
            {
                this.verb = verb;
                this.query = query;
                this.form = form;
            }

            public override string HttpMethod { get { return verb; } }
            public override NameValueCollection QueryString { get { return query; } }
            public override NameValueCollection Form { get { return form; } }
            public override NameValueCollection Headers { get { return headers; } }
            public override NameValueCollection ServerVariables { get { return new NameValueCollection(); } }
            /// <summary>
            /// Request cookies are always empty, and each read returns a new collection.
            /// </summary>
            public override HttpCookieCollection Cookies { get { return new HttpCookieCollection(); } }
            public override HttpFileCollectionBase Files { get { return new NoFiles(); } }
            public override UnvalidatedRequestValuesBase Unvalidated { get { return new Unvalidated(this); } }
            /// <summary>
            /// A query value takes precedence over a form value with the same key.
            /// </summary>
            public override string this[string key] { get { return query[key] ?? form[key]; } }
            /// <summary>
            /// The content type is fixed to form encoding, and the setter ignores any assignment.
            /// </summary>
            public override string ContentType { get { return "application/x-www-form-urlencoded"; } set { } }
            public override Stream InputStream { get { return Stream.Null; } }
            public override string ApplicationPath { get { return "/"; } }
            public override string AppRelativeCurrentExecutionFilePath { get { return "~/"; } }
            public override string PathInfo { get { return ""; } }
            public override Uri Url { get { return new Uri("http://127.0.0.1/"); } }
            public override string RawUrl { get { return "/"; } }
            public override bool IsLocal { get { return true; } }
            public override void ValidateInput() { }
        }

        /// <summary>
        /// MVC can read values that skip request validation through this object. Every read goes
        /// straight to the same collections as the request, so the validated and unvalidated values
        /// are the same.
        /// </summary>
        private class Unvalidated : UnvalidatedRequestValuesBase
        {
            private readonly HttpRequestBase request;
            public Unvalidated(HttpRequestBase request) { this.request = request; }
            public override NameValueCollection Form { get { return request.Form; } }
            public override NameValueCollection QueryString { get { return request.QueryString; } }
            public override NameValueCollection Headers { get { return request.Headers; } }
            public override HttpCookieCollection Cookies { get { return request.Cookies; } }
            public override HttpFileCollectionBase Files { get { return request.Files; } }
            public override string this[string key] { get { return request[key]; } }
        }

        private class NoFiles : HttpFileCollectionBase
        {
            public override int Count { get { return 0; } }
            public override string[] AllKeys { get { return new string[0]; } }
        }

        /// <summary>
        /// The response has a cache policy and one cookie collection that lasts for the request;
        /// Mvc.Cookies points at that collection.
        /// </summary>
        private class Response : HttpResponseBase
        {
            private readonly HttpCachePolicyBase cache = new CachePolicy();
            private readonly HttpCookieCollection cookies = new HttpCookieCollection();
            public override HttpCachePolicyBase Cache { get { return cache; } }
            public override HttpCookieCollection Cookies { get { return cookies; } }
        }

        /// <summary>
        /// After a successful check, AuthorizeAttribute sets the proxy max age and adds a
        /// validation callback on the response cache policy. These empty overrides let those calls
        /// succeed.
        /// </summary>
        private class CachePolicy : HttpCachePolicyBase
        {
            public override void SetProxyMaxAge(TimeSpan delta) { }
            public override void AddValidationCallback(HttpCacheValidateHandler handler, object data) { }
        }
    }
}
