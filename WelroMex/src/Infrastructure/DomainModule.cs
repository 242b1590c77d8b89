/*
 * Registers a set of services with Autofac for the rest of the program to resolve. Every
 * registration except LegacyPageManagementService is per dependency, so each resolve builds a new
 * instance. Most are exposed only as their concrete type, so consumers must ask for the class
 * itself.
 */
using Autofac;
using Autofac.Features.AttributeFilters;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Services;
using WelroMex.Infrastructure.Scheduler;

namespace WelroMex.Infrastructure;

public class DomainModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Per-dependency lifetime means no two consumers share an instance through the container.
        builder.RegisterType<IndexingQueueWatcher>()
               .AsSelf()
               .InstancePerDependency();

        builder.RegisterType<IndexingNotificationDispatcher>()
               .AsSelf()
               .InstancePerDependency();

        builder.RegisterType<IndexingReminderDispatcher>()
               .AsSelf()
               .InstancePerDependency();

        builder.RegisterType<IntegrationUploadWatcher>()
               .AsSelf()
               .InstancePerDependency();

        // Attribute filtering lets QueueScanner's constructor choose keyed services through
        // attributes.
        builder.RegisterType<QueueScanner>()
               .AsSelf()
               .WithAttributeFiltering()
               .InstancePerDependency();

        // Singleton, unlike the other services here, so one instance is shared across threads.
        builder.RegisterType<LegacyPageManagementService>()
               .AsImplementedInterfaces()
               .SingleInstance();

        // Registered only under its interfaces, so resolving the concrete FileStorageRepository
        // fails.
        builder.RegisterType<FileStorageRepository>()
               .AsImplementedInterfaces()
               .InstancePerDependency();

        // Exposed both as itself and under its interfaces; each request still yields a separate
        // instance.
        builder.RegisterType<IndexingThumbnailGenerator>()
               .AsSelf()
               .AsImplementedInterfaces()
               .InstancePerDependency();

        builder.RegisterType<FormSessionCleaner>()
               .AsSelf()
               .InstancePerDependency();

        builder.RegisterType<ClaimKeepAliveJob>()
               .AsSelf()
               .InstancePerDependency();
    }
}
