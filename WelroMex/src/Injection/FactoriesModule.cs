/*
 * Registers the export bundle types with Autofac: the bundle factory as one shared instance, and
 * the bundle context together with a generated delegate factory for creating contexts.
 */
using Autofac;
using Autofac.Builder;
using WelroMex.New_Core.Interfaces.Factories;

namespace WelroMex.Injection
{
    public class FactoriesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            ModelFactories(builder);
        }

        private void ModelFactories(ContainerBuilder builder)
        {
            //Registration of Factories

            builder
                .RegisterType<ExportBundleFactory>()
                .SingleInstance();

            // No lifetime is set here, so each resolve yields a new context.
            builder
                .RegisterType<ExportBundleContext>();

            builder
                .RegisterGeneratedFactory<ExportBundleContext.Factory>()
                .SingleInstance();
        }
    }
}
