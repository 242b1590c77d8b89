// Stand-in for the Autofac.Mvc5 integration package (see RequestScope.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Filters;
using System.Web.Routing;
using Autofac.Builder;
using Autofac.Features.Scanning;

namespace Autofac.Integration.Mvc
{
    /// <summary>
    /// MVC's dependency resolver over the container: services come from a lifetime scope opened for the
    /// current web request (tagged as the request scope) and ended by <see cref="RequestLifetimeHttpModule"/>.
    /// </summary>
    public class AutofacDependencyResolver : IDependencyResolver
    {
        private static readonly object ScopeKey = typeof(AutofacDependencyResolver);
        private readonly ILifetimeScope _container;

        public AutofacDependencyResolver(ILifetimeScope container)
        {
            _container = container;
        }

        public static AutofacDependencyResolver Current => DependencyResolver.Current as AutofacDependencyResolver;

        /// <summary>
        /// The scope of the current request; the container itself outside a request.
        /// </summary>
        public ILifetimeScope RequestLifetimeScope
        {
            get
            {
                var context = HttpContext.Current;
                if (context == null)
                    return _container;
                if (!(context.Items[ScopeKey] is ILifetimeScope scope))
                    context.Items[ScopeKey] = scope = _container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag,
                        builder => builder.RegisterInstance<HttpContextBase>(new HttpContextWrapper(context)));
                return scope;
            }
        }

        internal static void EndRequest(HttpContext context)
        {
            (context.Items[ScopeKey] as ILifetimeScope)?.Dispose();
            context.Items.Remove(ScopeKey);
        }

        public object GetService(Type serviceType) => RequestLifetimeScope.ResolveOptional(serviceType);

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return (IEnumerable<object>)RequestLifetimeScope.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType));
        }
    }

    /// <summary>
    /// Registers the web abstractions of the current request. A request scope holds the request's context
    /// from its start, so that code resolved after an await, where HttpContext.Current may be gone, still
    /// gets it.
    /// </summary>
    public class AutofacWebTypesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => new HttpContextWrapper(HttpContext.Current)).As<HttpContextBase>().InstancePerRequest();
            builder.Register(c => c.Resolve<HttpContextBase>().Request).As<HttpRequestBase>().InstancePerRequest();
            builder.Register(c => c.Resolve<HttpContextBase>().Response).As<HttpResponseBase>().InstancePerRequest();
            builder.Register(c => c.Resolve<HttpContextBase>().Server).As<HttpServerUtilityBase>().InstancePerRequest();
            builder.Register(c => c.Resolve<HttpContextBase>().Session).As<HttpSessionStateBase>().InstancePerRequest();
            builder.Register(c => c.Resolve<HttpRequestBase>().RequestContext).As<RequestContext>().InstancePerRequest();
            builder.Register(c => new UrlHelper(c.Resolve<RequestContext>())).AsSelf().InstancePerRequest();
        }
    }

    public static class MvcRegistrationExtensions
    {
        internal const string ControllerTypeKey = "AutofacMvcFilterControllerType";

        /// <summary>
        /// Every concrete MVC controller of the assembly, a new instance each time.
        /// </summary>
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterControllers(this ContainerBuilder builder, params Assembly[] assemblies)
        {
            return builder.RegisterAssemblyTypes(assemblies)
                .Where(t => typeof(IController).IsAssignableFrom(t) && !t.IsAbstract && t.Name.EndsWith("Controller", StringComparison.Ordinal))
                .InstancePerDependency();
        }

        public static IRegistrationBuilder<object, IConcreteActivatorData, SingleRegistrationStyle> AsAuthenticationFilterFor<TController>(this IRegistrationBuilder<object, IConcreteActivatorData, SingleRegistrationStyle> registration)
            where TController : IController
        {
            return registration.As<IAuthenticationFilter>().WithMetadata(ControllerTypeKey, typeof(TController));
        }

        public static IRegistrationBuilder<object, IConcreteActivatorData, SingleRegistrationStyle> AsActionFilterFor<TController>(this IRegistrationBuilder<object, IConcreteActivatorData, SingleRegistrationStyle> registration)
            where TController : IController
        {
            return registration.As<IActionFilter>().WithMetadata(ControllerTypeKey, typeof(TController));
        }

        /// <summary>
        /// Replaces MVC's attribute filter provider with one that also injects properties into filter
        /// attributes and adds the filters registered for the controller's type.
        /// </summary>
        public static void RegisterFilterProvider(this ContainerBuilder builder)
        {
            foreach (var provider in FilterProviders.Providers.OfType<FilterAttributeFilterProvider>().ToList())
                FilterProviders.Providers.Remove(provider);
            FilterProviders.Providers.Add(new AutofacFilterProvider());
        }
    }

    public class AutofacFilterProvider : FilterAttributeFilterProvider
    {
        public override IEnumerable<Filter> GetFilters(ControllerContext controllerContext, ActionDescriptor actionDescriptor)
        {
            var filters = base.GetFilters(controllerContext, actionDescriptor).ToList();
            var scope = AutofacDependencyResolver.Current?.RequestLifetimeScope;
            if (scope == null)
                return filters;

            foreach (var filter in filters)
                scope.InjectProperties(filter.Instance);

            var controllerType = controllerContext.Controller.GetType();
            filters.AddRange(registered<IAuthenticationFilter>(scope, controllerType));
            filters.AddRange(registered<IActionFilter>(scope, controllerType));
            return filters;
        }

        private static IEnumerable<Filter> registered<TFilter>(ILifetimeScope scope, Type controllerType)
        {
            return scope.Resolve<IEnumerable<Features.Metadata.Meta<Lazy<TFilter>>>>()
                .Where(meta => meta.Metadata.TryGetValue(MvcRegistrationExtensions.ControllerTypeKey, out var type) && ((Type)type).IsAssignableFrom(controllerType))
                .Select(meta => new Filter(meta.Value.Value, FilterScope.Controller, null));
        }
    }
}
