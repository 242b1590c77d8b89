// Stand-in for the Autofac.WebApi2 integration package (see RequestScope.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using System.Web.Http.Filters;
using Autofac.Builder;
using Autofac.Features.Metadata;
using Autofac.Features.Scanning;
using Autofac.Integration.Mvc;

namespace Autofac.Integration.WebApi
{
    public interface IAutofacAuthenticationFilter
    {
        Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken);

        Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken);
    }

    public interface IAutofacActionFilter
    {
        Task OnActionExecutingAsync(HttpActionContext actionContext, CancellationToken cancellationToken);

        Task OnActionExecutedAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Web API's dependency resolver: each request gets a lifetime scope tagged as the request scope,
    /// which Web API disposes when the request ends.
    /// </summary>
    public class AutofacWebApiDependencyResolver : IDependencyResolver
    {
        private readonly ILifetimeScope _container;

        public AutofacWebApiDependencyResolver(ILifetimeScope container)
        {
            _container = container;
        }

        public IDependencyScope BeginScope()
        {
            var context = System.Web.HttpContext.Current;
            // Unlike Autofac.WebApi2, whose request scope gets no System.Web registrations, this
            // stub also registers the current request's HttpContextBase in the scope when
            // HttpContext.Current is set at the time BeginScope runs; outside an ASP.NET request
            // it adds nothing.
            return new AutofacWebApiDependencyScope(_container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag, builder =>
            {
                if (context != null)
                    builder.RegisterInstance<System.Web.HttpContextBase>(new System.Web.HttpContextWrapper(context));
            }));
        }

        public object GetService(Type serviceType) => _container.ResolveOptional(serviceType);

        public IEnumerable<object> GetServices(Type serviceType) => (IEnumerable<object>)_container.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType));

        public void Dispose()
        {
        }
    }

    public class AutofacWebApiDependencyScope : IDependencyScope
    {
        public AutofacWebApiDependencyScope(ILifetimeScope lifetimeScope)
        {
            LifetimeScope = lifetimeScope;
        }

        public ILifetimeScope LifetimeScope { get; }

        public object GetService(Type serviceType) => LifetimeScope.ResolveOptional(serviceType);

        public IEnumerable<object> GetServices(Type serviceType) => (IEnumerable<object>)LifetimeScope.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType));

        public void Dispose() => LifetimeScope.Dispose();
    }

    public static class WebApiRegistrationExtensions
    {
        internal const string ControllerTypeKey = "AutofacWebApiFilterControllerType";

        /// <summary>
        /// Every concrete Web API controller of the assembly, a new instance each time.
        /// </summary>
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterApiControllers(this ContainerBuilder builder, params Assembly[] assemblies)
        {
            // Controllers here get a new instance on every resolve, whereas Autofac.WebApi2
            // registers them with one instance per request.
            return builder.RegisterAssemblyTypes(assemblies)
                .Where(t => typeof(IHttpController).IsAssignableFrom(t) && !t.IsAbstract && t.Name.EndsWith("Controller", StringComparison.Ordinal))
                .InstancePerDependency();
        }

        public static IRegistrationBuilder<object, IConcreteActivatorData, SingleRegistrationStyle> AsWebApiAuthenticationFilterFor<TController>(this IRegistrationBuilder<object, IConcreteActivatorData, SingleRegistrationStyle> registration)
            where TController : IHttpController
        {
            return registration.As<IAutofacAuthenticationFilter>().WithMetadata(ControllerTypeKey, typeof(TController));
        }

        public static IRegistrationBuilder<object, IConcreteActivatorData, SingleRegistrationStyle> AsWebApiActionFilterFor<TController>(this IRegistrationBuilder<object, IConcreteActivatorData, SingleRegistrationStyle> registration)
            where TController : IHttpController
        {
            return registration.As<IAutofacActionFilter>().WithMetadata(ControllerTypeKey, typeof(TController));
        }

        /// <summary>
        /// Adds a filter provider that runs the filters registered for each controller's type, resolved from
        /// the request's scope.
        /// </summary>
        public static void RegisterWebApiFilterProvider(this ContainerBuilder builder, HttpConfiguration configuration)
        {
            // This stub only adds a provider. Unlike Autofac.WebApi2, it leaves Web API's default
            // attribute filter provider in place and injects no properties into filter attributes.
            configuration.Services.Add(typeof(IFilterProvider), new AutofacWebApiFilterProvider());
        }

        /// <summary>
        /// The filters registered for the action's controller type, from the request's scope, in registration order.
        /// </summary>
        internal static List<TFilter> Resolve<TFilter>(HttpActionContext context)
        {
            var scope = ((AutofacWebApiDependencyScope)context.Request.GetDependencyScope()).LifetimeScope;
            var controllerType = context.ControllerContext.ControllerDescriptor.ControllerType;
            return scope.Resolve<IEnumerable<Meta<Lazy<TFilter>>>>()
                .Where(meta => meta.Metadata.TryGetValue(ControllerTypeKey, out var type) && ((Type)type).IsAssignableFrom(controllerType))
                .Select(meta => meta.Value.Value)
                .ToList();
        }
    }

    internal class AutofacWebApiFilterProvider : IFilterProvider
    {
        public IEnumerable<FilterInfo> GetFilters(HttpConfiguration configuration, HttpActionDescriptor actionDescriptor)
        {
            yield return new FilterInfo(new AuthenticationFilterAdapter(), FilterScope.Controller);
            yield return new FilterInfo(new ActionFilterAdapter(), FilterScope.Controller);
        }
    }

    /// <summary>
    /// Runs, in registration order, every <see cref="IAutofacAuthenticationFilter"/> registered for the controller.
    /// </summary>
    internal class AuthenticationFilterAdapter : IAuthenticationFilter
    {
        public bool AllowMultiple => true;

        public async Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            foreach (var filter in filters(context.ActionContext))
                await filter.AuthenticateAsync(context, cancellationToken);
        }

        public async Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            foreach (var filter in filters(context.ActionContext))
                await filter.ChallengeAsync(context, cancellationToken);
        }

        private static IEnumerable<IAutofacAuthenticationFilter> filters(HttpActionContext context)
        {
            return WebApiRegistrationExtensions.Resolve<IAutofacAuthenticationFilter>(context);
        }
    }

    /// <summary>
    /// Runs every <see cref="IAutofacActionFilter"/> registered for the controller around the action.
    /// </summary>
    internal class ActionFilterAdapter : ActionFilterAttribute
    {
        public override bool AllowMultiple => true;

        public override async Task OnActionExecutingAsync(HttpActionContext actionContext, CancellationToken cancellationToken)
        {
            foreach (var filter in filters(actionContext))
                await filter.OnActionExecutingAsync(actionContext, cancellationToken);
        }

        public override async Task OnActionExecutedAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            foreach (var filter in filters(actionExecutedContext.ActionContext).Reverse())
                await filter.OnActionExecutedAsync(actionExecutedContext, cancellationToken);
        }

        private static IEnumerable<IAutofacActionFilter> filters(HttpActionContext context)
        {
            return WebApiRegistrationExtensions.Resolve<IAutofacActionFilter>(context);
        }
    }
}
