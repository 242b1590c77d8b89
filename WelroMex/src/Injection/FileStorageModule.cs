using Autofac;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.FileManagement.Infrastructure.EF;
using PriraTor.WebApps.FileManagement.ThumbnailGenerator;
using PriraTor.WebApps.FileSource;
using PriraTor.WebApps.FileSource.Directory;

namespace WelroMex.Injection
{
    /// <summary>
    /// The file storage (its index database and content folder), its thumbnail dispatcher and the
    /// file sources. FileStorageRepository itself is registered by DomainModule.
    /// </summary>
    public class FileStorageModule : Module
    {
        private const string IndexDbPath = "~/App_Data/_internal/files/index.db3";

        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(context => new FileStorageContext($"Data Source={context.Resolve<IPathResolverHelper>().Resolve(IndexDbPath)}"))
                   .AsSelf()
                   .InstancePerDependency();

            builder.Register(context => new FileStorageLocation(context.Resolve<IPathResolverHelper>()))
                   .AsSelf()
                   .SingleInstance();

            builder.RegisterType<FilesystemFacade>()
                   .As<IFilesystemFacade>()
                   .InstancePerDependency();

            // One queue for the whole application, filled by the listeners and drained by the job.
            builder.RegisterType<ThumbnailDispatcher>()
                   .AsSelf()
                   .SingleInstance();

            builder.RegisterType<DirectoryFileSourceService>()
                   .As<IFileSourceService>()
                   .SingleInstance();

            builder.RegisterType<FileSourceServiceLocator>()
                   .As<IFileSourceServiceLocator>()
                   .SingleInstance();
        }
    }
}
