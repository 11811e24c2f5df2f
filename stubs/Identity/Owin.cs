// Stand-in for OWIN (Owin, Microsoft.Owin, Microsoft.Owin.Host.SystemWeb, Microsoft.AspNet.Identity.Owin), which is
// not served here: a per-request context in HttpContext.Items whose objects come from factories registered at start,
// as app.CreatePerOwinContext does.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Web;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;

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
        IDictionary<string, object> Environment { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    /// <summary>One request's objects: made on first use from the registered factory, disposed at the request's end.</summary>
    public class OwinContext : IOwinContext, IDisposable
    {
        private readonly Dictionary<string, object> environment = new Dictionary<string, object>();
        public IDictionary<string, object> Environment { get { return environment; } }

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

        public IOwinContext Set<T>(string key, T value)
        {
            environment[key] = value;
            return this;
        }

        public void Dispose()
        {
            foreach (var value in environment.Values)
                (value as IDisposable)?.Dispose();
            environment.Clear();
        }
    }
}

namespace Microsoft.AspNet.Identity.Owin
{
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
        private const string Key = "owin.Context";
        private static readonly ConditionalWeakTable<HttpApplication, object> subscribed = new ConditionalWeakTable<HttpApplication, object>();

        public static IOwinContext GetOwinContext(this HttpContextBase context)
        {
            var owin = context.Items[Key] as OwinContext;
            if (owin == null)
            {
                owin = new OwinContext();
                context.Items[Key] = owin;
                var application = context.ApplicationInstance;
                if (application != null)
                    subscribed.GetValue(application, app =>
                    {
                        app.EndRequest += (sender, e) => (((HttpApplication)sender).Context.Items[Key] as OwinContext)?.Dispose();
                        return app;
                    });
            }
            return owin;
        }
    }
}
