// Stand-in for the Autofac.Mvc5 and Autofac.WebApi2 integration packages, which no registry here serves:
// controllers and filters resolved from the container, one lifetime scope per web request. Own code,
// written from the site's calls.
using System;
using System.Web;
using Autofac;
using Autofac.Builder;

namespace Autofac.Integration.Mvc
{
    public static class MatchingScopeLifetimeTags
    {
        /// <summary>
        /// Tag of the lifetime scope that lives for one web request (MVC and Web API alike).
        /// </summary>
        public static readonly object RequestLifetimeScopeTag = "AutofacWebRequest";
    }

    public static class RegistrationExtensions
    {
        /// <summary>
        /// One instance per web request; resolving it outside a request fails.
        /// </summary>
        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> InstancePerRequest<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration)
        {
            return registration.InstancePerMatchingLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag);
        }
    }

    /// <summary>
    /// Ends the MVC request scope of <see cref="AutofacDependencyResolver"/> when the request ends (registered in Web.config).
    /// </summary>
    public class RequestLifetimeHttpModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.EndRequest += (sender, e) => AutofacDependencyResolver.EndRequest(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }
    }
}
