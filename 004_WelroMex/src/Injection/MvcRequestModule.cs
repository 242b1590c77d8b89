using System.Web;
using Autofac;
using Autofac.Integration.Mvc;
using WelroMex.MVC.Home.Requests.Handlers;
using WelroMex.MVC.Shared;

namespace WelroMex.Injection
{
    /// <summary>
    /// The same registrations as MvcModule but its menu item factory, so that the current user and
    /// the page permission and pending count helpers are there while that module is not built (its
    /// menu item factory waits for the page controllers); where both load, the one registered last
    /// is resolved.
    /// </summary>
    public class MvcRequestModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The IPrincipal of the current request
            builder.Register(context => context.Resolve<HttpContextBase>().User)
                .InstancePerRequest();

            builder.RegisterType<IndexingPendingCountStrategy>()
                .AsSelf()
                .InstancePerLifetimeScope();

            builder.RegisterType<PagePermissionFacade>()
                .InstancePerDependency();

            builder.RegisterType<LegacyQueueCreationFacade>()
                .SingleInstance();
        }
    }
}
