using Autofac;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Util.Encoding;
using WelroMex.MVC.Helpers;

namespace WelroMex.Injection
{
    /// <summary>
    /// Autofac module providing web interface services
    /// </summary>
    public class InterfaceModule : Module
    {
        /// <summary>
        /// Both helpers are single instances shared across all requests, so they must not hold
        /// per-request state.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Route and page values are encoded with this helper by controllers and handlers.
            builder.RegisterType<EncodingHelper>().AsSelf().SingleInstance();

            // App-relative paths ("~/App_Data/...") are mapped to the site's folders.
            builder.RegisterType<PathResolverHelper>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
