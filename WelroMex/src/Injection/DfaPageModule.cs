/*
 * Wires up archive bundle handling. ArchiveBundle and ArchiveArtefactCollection are built new on
 * each resolve. The proxy factory and the XML readers are shared singletons, and each reader can
 * be resolved either by its interfaces or by its own type.
 */
using Autofac;
using Autofac.Builder;
using PriraTor.Abstractions.Archive;
using PriraTor.WebApps.FileManagement.Bundle;
using PriraTor.WebApps.FileManagement.Bundle.Archive;
using PriraTor.WebApps.FileManagement.Bundle.Archive.Index;
using PriraTor.WebApps.Forms.Sessions;
using PriraTor.WebApps.Forms.Templates;
using PriraTor.WebApps.Metadata.Serialization.Xml;
using WelroMex.Shared.Fields.Results;
using System.Reflection;

namespace WelroMex.Injection
{
    public class DfaPageModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<FieldResultConverter>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<ArchiveBundle>().InstancePerDependency();

            builder.RegisterType<ArchiveProxyFactory>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // AutoActivate makes the container create this singleton as soon as it is built, so
            // constructor failures show up at startup rather than on first use; only this reader
            // and the artefact index reader do so.
            builder.RegisterType<XmlBundleInfoReader>()
                 .AsImplementedInterfaces()
                 .AsSelf()
                 .SingleInstance()
                 .AutoActivate();

            builder.RegisterType<XmlArtefactIndexReader>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance()
            .AutoActivate();

            // Unlike the two readers above, this reader and the ones after it are created lazily,
            // on their first resolve.
            builder.RegisterType<XmlHistoryReader>()
                 .AsImplementedInterfaces()
                 .AsSelf()
                 .SingleInstance();

            builder.RegisterType<XmlMetadataReader>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();


            builder.RegisterType<XmlSessionReader>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<XmlTemplateReader>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<ArchiveArtefactCollection>()
                .InstancePerDependency();

            // Autofac implements the nested Factory delegate by resolving
            // ArchiveArtefactCollection with the delegate's arguments, and because the collection
            // is registered per dependency, each call returns a new collection.
            builder.RegisterGeneratedFactory<ArchiveArtefactCollection.Factory>()
                .InstancePerDependency();
        }
    }
}
