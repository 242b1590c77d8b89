/*
 * Registers the monitoring query services. The query resolver, exposed as IObserveeQueryResolver,
 * and the indexing query service get a new instance on every resolve, while the directory query
 * service is shared as one instance under its interfaces.
 */
using Autofac;
using PriraTor.WebApps.Monitoring.Query;
using PriraTor.WebApps.Monitoring.Query.Directory;
using PriraTor.WebApps.Monitoring.Query.Indexing;
using WelroMex.Pages.Monitoring;

namespace WelroMex.Injection.Pages
{
    public class MonitoringModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<AutofacQueryResolver>()
                .As<IObserveeQueryResolver>()
                .InstancePerDependency();

            builder
                .RegisterType<IndexingQueryService>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder
                .RegisterType<DirectoryQueryService>()
                .AsImplementedInterfaces()
                .SingleInstance();
        }
    }
}
