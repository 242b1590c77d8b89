using Autofac;
using PriraTor.WebApps.Util.Encoding;

namespace WelroMex.Injection
{
    /// <summary>
    /// Autofac module providing web interface services
    /// </summary>
    public class InterfaceModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Route and page values are encoded with this helper by controllers and handlers.
            builder.RegisterType<EncodingHelper>().AsSelf().SingleInstance();
        }
    }
}
