/*
 * Registers MVC web types. These are the HttpContextBase abstractions, the current request's
 * IPrincipal, and the facades and factories the pages use.
 */
using Autofac;
using Autofac.Integration.Mvc;
using WelroMex.MVC.Home.Requests.Handlers;
using WelroMex.MVC.Shared;
using System.Security.Principal;
using System.Web;

namespace WelroMex.Injection
{
    public class MvcModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // From Autofac.Integration.Mvc: 
            // This registers the HttpContextBase and other web abstractions
            builder.RegisterModule<AutofacWebTypesModule>();

            // Register the IPrincipal of the current request
            builder.Register(context => context.Resolve<HttpContextBase>().User)
                .InstancePerRequest();

            // InstancePerLifetimeScope gives one instance per scope. Unlike InstancePerRequest, it
            // still resolves outside a web request scope.
            builder.RegisterType<IndexingPendingCountStrategy>()
                .AsSelf()
                .InstancePerLifetimeScope();

            builder.RegisterType<PagePermissionFacade>()
                .InstancePerDependency();

            // InstancePerRequest requires an HTTP request lifetime scope, so resolving this
            // outside a request fails.
            builder.RegisterType<MenuItemFactory>()
                .AsSelf()
                .InstancePerRequest();

            builder.RegisterType<LegacyQueueCreationFacade>()
                .SingleInstance();
        }
    }
}
