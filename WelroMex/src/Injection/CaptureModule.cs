using Autofac;
using Autofac.Core;
using PriraTor.WebApps.Capture;
using PriraTor.WebApps.Capture.Devices;
using PriraTor.WebApps.Capture.Throughput;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using WelroMex.Authentication.Capture;

namespace WelroMex.Injection
{
    /// <summary>
    /// Capture: the device registry, the device tokens, the throughput database with its queries,
    /// and the capture facade.
    /// </summary>
    public class CaptureModule : Module
    {
        private const string ThroughputDb = "~/App_Data/_internal/capture/throughput.db3";

        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(context => $"Data Source={context.Resolve<IPathResolverHelper>().Resolve(ThroughputDb)}")
                .Named<string>("capture.throughput.db");

            builder.RegisterType<Bootstrap>()
                .WithParameter(ResolvedParameter.ForNamed<string>("capture.throughput.db"))
                .AsSelf();

            builder.RegisterType<ThroughputRepository>()
                .WithParameter(ResolvedParameter.ForNamed<string>("capture.throughput.db"))
                .AsSelf();

            builder.RegisterMediatrHandlers(typeof(ThroughputRepository).Assembly,
                type => type.Namespace?.StartsWith("PriraTor.WebApps.Capture") ?? false);

            builder.RegisterType<CaptureFacade>()
                .As<ICaptureFacade>()
                .InstancePerDependency();

            // Tokens are kept in memory by the service, so there is one for the application.
            builder.RegisterType<CaptureDevicesAuthenticationService>()
                .As<ICaptureDevicesAuthenticationService>()
                .SingleInstance();
        }
    }
}
