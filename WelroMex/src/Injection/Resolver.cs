using System.Reflection;
using System.Web.Http;
using System.Web.Mvc;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Autofac.Integration.Mvc;
using Autofac.Integration.WebApi;
using Microsoft.Extensions.DependencyInjection;
using WelroMex.WebAPI.Filters.Auth;

namespace WelroMex.Injection
{
    public static class Resolver
    {
        #region Container

        private static IContainer _container;

        /// <summary>
        /// Built lazily on first access with no lock, so two threads racing on startup could each
        /// build a container; only the last assignment is kept.
        /// </summary>
        public static IContainer Container => _container ?? (_container = construct());

        #endregion Container

        private static IContainer construct()
        {
            //define container
            var builder = new ContainerBuilder();
 
            // Register configuration
            builder.Register(context => ConfigurationLoader.Instance);

            // Register service collection
            builder.Populate(getServiceCollection());

            //register MVC
            buildMvc(builder);

            //register components
            builder.RegisterControllers(typeof(MvcApplication).Assembly);
            // Supplies request-scoped web types such as HttpRequestBase, which
            // AppPageControllerBaseInjectedMembers takes in its constructor.
            builder.RegisterModule<AutofacWebTypesModule>();

            //Register WEBAPI
            builder.RegisterApiControllers(Assembly.GetExecutingAssembly());
            
            // Picks up every Module in this assembly (settings, logging, factories, pages, forms),
            // so a new module is registered just by existing here.
            builder.RegisterAssemblyModules(Assembly.GetExecutingAssembly());

            //build container
            return builder.Build();
        }

        private static void buildMvc(ContainerBuilder builder)
        {
            // register all controllers
            builder
                .RegisterControllers(Assembly.GetExecutingAssembly());
            // Controllers are also registered again in construct; Autofac keeps the last
            // registration as the default, so duplicates are harmless but both calls scan the
            // assembly.
            builder
                .RegisterApiControllers(Assembly.GetExecutingAssembly());

            // Register attribute filter providers so you can inject dependencies into attributes. Also an example of registering
            // something with the extensions to have it execute per-request. Since the ActionFilterAttributeFilterProvider will be
            // resolved once for the lifetime of the container and it needs services that are InstancePerRequest, we have to
            // do this registration so that the things that attribute wants are executing in the right lifetime scope.
            builder.RegisterType<AuthenticationFilter>().AsAuthenticationFilterFor<Controller>().InstancePerRequest();
            builder.RegisterType<SessionValidatorExecutionFilter>().AsActionFilterFor<Controller>().InstancePerRequest();

            //Api
            builder.RegisterType<APIAuthenticationFilter>().AsWebApiAuthenticationFilterFor<ApiController>().InstancePerRequest();
            builder.RegisterType<ApiSessionFilter>().AsWebApiActionFilterFor<ApiController>().InstancePerRequest();
            // Two Web API authentication filters are registered for ApiController; both run on
            // each request.
            builder.RegisterType<ImpersonationFilter>().AsWebApiAuthenticationFilterFor<ApiController>().InstancePerRequest();
            // Without the filter providers the per-request filter registrations above are never
            // applied to actions.
            builder.RegisterFilterProvider();       //filter provider for MVC controllers
            builder.RegisterWebApiFilterProvider(GlobalConfiguration.Configuration);    //filter provider for WebAPI controllers
        }

        private static ServiceCollection getServiceCollection()
        {
            var services = new ServiceCollection();

            // Adds the options infrastructure so IOptions<T> can be resolved through Autofac.
            services.AddOptions();

            return services;
        }
    }
}
