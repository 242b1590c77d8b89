/*
 * Registers metadata-to-field mapping services. The mapper, the field factories and VueHelper are
 * shared singletons, while VuePaymentProviderFactory is built fresh on each resolve.
 */
using Autofac;
using WelroMex.Fields.IMF;
using WelroMex.MVC.Forms.Fields.Vue;
using WelroMex.MVC.Shared.Fields;
using WelroMex.New_Business.Services.Metadata;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Types;
using System.Linq;

namespace WelroMex.Injection
{
    public class MetadataModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MetadataToFieldMapper>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<ItemMetadataFieldFactory>().SingleInstance();
            builder.RegisterType<VueHelper>().SingleInstance();
            builder.RegisterType<VuePaymentProviderFactory>().InstancePerDependency();
            // Each type in this assembly that closes IItemMetadataFieldFactory<T> becomes a
            // singleton under its interfaces, so consumers can ask for the factory of a specific
            // item type.
            builder.RegisterAssemblyTypes(ThisAssembly)
                    .Where(type => type.IsClosedTypeOf(typeof(IItemMetadataFieldFactory<>)))
                    .AsImplementedInterfaces()
                    .SingleInstance();
        }
    }
}
