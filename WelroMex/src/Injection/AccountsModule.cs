using Autofac;
using WelroMex.New_Business.Commands.Artifacts;

namespace WelroMex.Injection
{
    /// <summary>
    /// The metadata of the users' form templates (ServicesModule registers sessions and application keys).
    /// </summary>
    public class AccountsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Nothing else registers it; its delegate factory (MetadataXmlSerializerProxy.Factory)
            // wraps the metadata a template or a saved form keeps.
            builder.RegisterType<MetadataXmlSerializerProxy>()
                .InstancePerDependency();
        }
    }
}
