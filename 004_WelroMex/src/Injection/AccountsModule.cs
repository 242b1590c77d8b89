using Autofac;
using WelroMex.Authentication.ApplicationKeys;
using WelroMex.New_Business.Commands.Artifacts;
using WelroMex.Session;

namespace WelroMex.Injection
{
    /// <summary>
    /// Sessions, the users' application keys, and the metadata of their form templates.
    /// </summary>
    public class AccountsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The same registrations as in ServicesModule, so that sessions and application keys are
            // there while that module is not built; where both load, the one registered last is
            // resolved. One session service holds the sessions of the whole application.
            builder.RegisterType<CachedSessionService>()
                .As<ISessionService>()
                .SingleInstance();

            builder.RegisterType<BasicApplicationKeyManagerService>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Nothing else registers it; its delegate factory (MetadataXmlSerializerProxy.Factory)
            // wraps the metadata a template or a saved form keeps.
            builder.RegisterType<MetadataXmlSerializerProxy>()
                .InstancePerDependency();
        }
    }
}
