/*
 * Registers FieldResultConverter as one shared instance under each interface it implements, not
 * under its own type.
 */
using Autofac;
using WelroMex.Shared.Fields.Results;

namespace WelroMex.Injection
{
    public class CoreModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<FieldResultConverter>()
                .AsImplementedInterfaces()
                .SingleInstance();
        }
    }
}
