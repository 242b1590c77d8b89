using Autofac;
using WelroMex.Injection.Aggregated;
using WelroMex.Types;

namespace WelroMex.Injection
{
    public class AggregatedModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One set of injected members per web request, shared by every controller that uses
            // them in that request.
            builder.RegisterType<AppPageControllerBaseInjectedMembers>().InstancePerRequest();
            // The page permission levels they hand on, at the default page permission.
            builder.RegisterType<PermissionHelper>().AsSelf().SingleInstance();
        }
    }
}
