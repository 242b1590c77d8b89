/*
 * Builds the Autofac registrations for the indexing application. The event store, process-manager
 * storage and read model each pick SQLite, SQL Server or in-memory from configuration read once
 * while the module loads. Named registrations keyed "indexing" tie the pieces together: the chosen
 * event storage and bootstrapper feed Bootstrap and ProjectionStreamer, and the read context feeds
 * MediatR handlers and MassTransit consumers. SQLite files come from app-relative paths under
 * App_Data that IPathResolverHelper turns into real paths at resolve time. Process-manager units
 * of work live one per lifetime scope tagged with the process-manager scope name.
 */
using System;
using System.IO.Abstractions;
using System.Linq;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Indexing;
using PriraTor.WebApps.Indexing.Domain;
using PriraTor.WebApps.Indexing.Domain.Item;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers.PreProcessItem;
using PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers;
using PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers.Memory;
using PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers.SqlServer;
using PriraTor.WebApps.Indexing.ProcessManagers.CreateNewItem;
using PriraTor.WebApps.Indexing.ProcessManagers.ProcessItem;
using PriraTor.WebApps.Indexing.ProcessManagers.PreProcessItem;
using PriraTor.WebApps.Indexing.Processing.PreProcessing;
using PriraTor.WebApps.Indexing.Processing.Processing;
using PriraTor.WebApps.Indexing.ProcessManagers;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.ReadModel.Sqlite;
using PriraTor.WebApps.Indexing.ReadModel.SqlServer;
using PriraTor.WebApps.Indexing.Services;
using PriraTor.WebApps.Indexing.Throughput;
using PriraTor.WebApps.Infrastructure.EventStore.Sqlite;
using PriraTor.WebApps.Infrastructure.EventStore.SqlServer;
using WelroMex.API.Pages.Indexing.Requests.Handlers;
using WelroMex.Infrastructure.Scheduler;
using WelroMex.Pages.RIA;
using WelroMex.Pages.RIA.Commands;
using WelroMex.Indexing.PreProcessing.Executors;
using PriraTor.WebApps.Indexing.PreProcessor.OCR;
using GreenPipes.Internals.Extensions;
using MassTransit;
using MassTransit.AutofacIntegration;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using PriraTor.WebApps.Indexing.Notifications;

namespace WelroMex.Injection
{
    /// <summary>
    /// Autofac calls Load when this module is added with RegisterModule, so nothing here runs until
    /// the container is being built.
    /// </summary>
    public class IndexingModule : Autofac.Module
    {
        /// <summary>
        /// App-relative path; IPathResolverHelper turns it into the real file path each time the
        /// events store or its bootstrapper is resolved.
        /// </summary>
        private const string InternalEventsDb = "~/App_Data/_internal/indexing/events.db3";
        private const string InternalReadDb = "~/App_Data/_internal/indexing/read-320.db3";
        private const string InternalThroughputDb = "~/App_Data/_internal/indexing/throughput.db3";
        /// <summary>
        /// Tag that lifetime scopes must carry for the process-manager unit of work to resolve;
        /// outside such a scope Autofac throws.
        /// </summary>
        private const string ProcessManagerScope = "PriraTor.WebApps.Indexing.ProcessManager";
        /// <summary>
        /// The platform assembly holds every application's classes; these registrations take the
        /// indexing ones.
        /// </summary>
        private static bool inIndexing(Type type) => type.Namespace != null && type.Namespace.StartsWith("PriraTor.WebApps.Indexing");

        /// <summary>
        /// Prefix test, so every throughput type also passes inIndexing; registerQuota relies on
        /// this to split handlers between the two sets.
        /// </summary>
        private static bool inThroughput(Type type) => type.Namespace != null && type.Namespace.StartsWith("PriraTor.WebApps.Indexing.Throughput");
        /// <summary>
        /// The sub-registrations reference each other only by name or key, so a named service may
        /// be registered after the code that uses it.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            registerInfrastructure(builder);
            registerBootstrap(builder);
            registerDomain(builder);
            registerApplication(builder);
            registerQuota(builder);
        }
        private void registerQuota(ContainerBuilder builder)
        {
            // Builds "Data Source=<resolved throughput.db3 path>" on each resolve; handlers and
            // QuotaRepository receive it through the name below.
            builder.Register(context => $"Data Source={context.Resolve<IPathResolverHelper>().Resolve(InternalThroughputDb)}")
                .Named<string>("indexing.throughput.db");
            builder.RegisterType<QuotaRepository>().WithParameter(ResolvedParameter.ForNamed<string>("indexing.throughput.db"))
                .AsSelf().AsImplementedInterfaces();
            builder.RegisterMediatrHandlers(typeof(QuotaRepository).Assembly, inThroughput)
                .WithParameter(ResolvedParameter.ForNamed<string>("indexing.throughput.db"));
            // ForKeyed matches the Named<DbContext>("indexing") registration of whichever read
            // model is configured, because Autofac names are string keys.
            builder.RegisterMediatrHandlers(typeof(Bootstrap).Assembly, type => inIndexing(type) && !inThroughput(type))
                .WithParameter(ResolvedParameter.ForKeyed<DbContext>("indexing"));
            // One PoolUpdater serves the whole container, while each QuotaFacade request gets a
            // new instance.
            builder.RegisterType<PoolUpdater>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<QuotaFacade>().AsImplementedInterfaces().InstancePerDependency();
        }
        private static void registerInfrastructure(ContainerBuilder builder)
        {
            registerEventStoreInfrastructure(builder);
            registerDomainInfrastructure(builder);
            registerProcessManagerInfrastructure(builder);
            // The logs directory path is resolved each time the repository is resolved, because a
            // lambda registration defaults to instance per dependency.
            builder.Register(context =>
                    new FilesystemProcessingRepository(
                        context.Resolve<IPathResolverHelper>()
                            .Resolve("~/App_Data/_internal/indexing/preProcessing/logs")))
                .AsImplementedInterfaces();
            builder.RegisterType<JobLoggerFactory>().AsImplementedInterfaces().SingleInstance();
        }
        private static void registerProcessManagerInfrastructure(ContainerBuilder builder)
        {
            // Read at module load, so changing the setting later has no effect until the container
            // is rebuilt; a missing key (null) selects memory storage.
            var provider = ConfigurationLoader.Instance["apps:indexing:processManager:provider"];
            switch (provider)
            {
                case null:
                case "memory":
                    registerMemoryProcessManagerStorage(builder);
                    break;
                case "sqlServer":
                    registerSqlServerProcessManagerStorage(builder);
                    break;
            }
            // Exposes the scoped unit of work's CreateItem member under its interfaces, so it can
            // only be resolved inside a process-manager scope, and it shares that scope's unit of
            // work with the other two members below.
            builder.Register(context => context.Resolve<IManagerUnitOfWork>().CreateItem)
                .AsImplementedInterfaces();
            builder.Register(context => context.Resolve<IManagerUnitOfWork>().PreProcessing)
                .AsImplementedInterfaces();
            builder
                .Register(context => context.Resolve<IManagerUnitOfWork>().Processing)
                .AsImplementedInterfaces();
            // Replay and streamer are singletons registered as their own type only, so consumers
            // must ask for the concrete class.
            builder.RegisterType<ProcessManagerReplay>()
                .SingleInstance();
            builder.RegisterType<ProcessManagerStreamer>()
                .SingleInstance();
        }
        private static void registerMemoryProcessManagerStorage(ContainerBuilder builder)
        {
            // One unit of work per tagged process-manager scope; all members resolved from the
            // same scope share it.
            builder.RegisterType<MemoryManagerUnitOfWork>()
                .AsSelf()
                .AsImplementedInterfaces()
                .InstancePerMatchingLifetimeScope(ProcessManagerScope);
            builder.RegisterType<MemoryProcessManagerBootstrap>()
                .AsSelf()
                .AsImplementedInterfaces().SingleInstance();
        }
        private static void registerSqlServerProcessManagerStorage(ContainerBuilder builder)
        {
            // The connection string is captured once here and passed by type to both the unit of
            // work and the bootstrap, so both use the same database.
            var connectionString =
                ConfigurationLoader.Instance["apps:indexing:processManager:sqlServer:connectionString"];
            builder.RegisterType<SqlServerManagerUnitOfWork>()
                .AsSelf()
                .AsImplementedInterfaces()
                .InstancePerMatchingLifetimeScope(ProcessManagerScope)
                .WithParameter(TypedParameter.From(connectionString));
            builder.RegisterType<SqlServerProcessManagerBootstrap>()
                .AsSelf()
                .AsImplementedInterfaces()
                .SingleInstance()
                .WithParameter(TypedParameter.From(connectionString));
        }
        private static void registerDomainInfrastructure(ContainerBuilder builder)
        {
            // Each of these three is instance per dependency, so no two resolutions share an
            // instance, even within one lifetime scope.
            builder.RegisterType<EventStoreUnitOfWork<IDomainEvent>>()
                .AsImplementedInterfaces()
                .InstancePerDependency();
            builder.RegisterType<Repository<IDomainEvent>>()
                .AsImplementedInterfaces()
                .InstancePerDependency();
            builder.RegisterType<IdentityMap<IDomainEvent>>()
                .AsImplementedInterfaces()
                .InstancePerDependency();
        }
        private static void registerEventStoreInfrastructure(ContainerBuilder builder)
        {
            // A null key selects SQLite, and an unknown value stops container building with the
            // exception below.
            var provider = ConfigurationLoader.Instance["apps:indexing:event:store:provider"];
            switch (provider)
            {
                case null:
                case "sqlite":
                    registerSqliteEventStore(builder);
                    break;
                case "sqlServer":
                    registerSqlServerEventStore(builder);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Event store provider is incompatable for indexing app");
            }
        }
        private static void registerSqliteEventStore(ContainerBuilder builder)
        {
            // The constructor parameter named dbFile receives the resolved events.db3 path;
            // renaming that parameter would leave it unsupplied. The "indexing" name is what
            // ProjectionStreamer asks for.
            builder.RegisterType<SqliteEventStorage<IDomainEvent>>()
                .AsSelf()
                .AsImplementedInterfaces()
                .Named<IEventStorage<IDomainEvent>>("indexing")
                .WithParameter((info, context) => info.Name == "dbFile",
                    (info, context) => context.Resolve<IPathResolverHelper>().Resolve(InternalEventsDb));
            var sqliteEventBootstrapper = builder.RegisterType<PriraTor.WebApps.Infrastructure.EventStore.Sqlite.SqliteEventBootstrapper>()
                .Named<IEventBootstrapper>("indexing");
            // Gives the bootstrapper the same resolved events path as the storage, so it prepares
            // the file the storage reads and writes.
            sqliteEventBootstrapper.WithParameter(new ResolvedParameter((info, context) => info.Name == "dbFile",
                (info, context) => context.Resolve<IPathResolverHelper>().Resolve(InternalEventsDb)));
        }
        private static void registerSqlServerEventStore(ContainerBuilder builder)
        {
            var section = ConfigurationLoader.Instance.GetSection("apps:indexing:event:store:sqlServer");
            // The section is captured at load time and bound into SqlServerEventStorageOptions
            // whenever the options system creates them.
            builder.Register((context, parameters) => new ConfigureFromConfigurationOptions<SqlServerEventStorageOptions>(section))
                .As<IConfigureOptions<SqlServerEventStorageOptions>>();
            builder.RegisterType<PriraTor.WebApps.Infrastructure.EventStore.SqlServer.SqlServerEventStorage<IDomainEvent>>()
                .AsSelf()
                .AsImplementedInterfaces()
                .Named<IEventStorage<IDomainEvent>>("indexing");
            builder.RegisterType<PriraTor.WebApps.Infrastructure.EventStore.SqlServer.SqlServerEventBootstrapper>()
                .Named<IEventBootstrapper>("indexing");
        }
        /// <summary>
        /// Handlers, receivers and the restart job are registered as their own types with a fresh
        /// instance per resolution.
        /// </summary>
        private void registerProcessManagers(ContainerBuilder builder)
        {
            registerPreProcessor(builder);
            registerProcessor(builder);
            builder.RegisterType<CreateItemManagerHandler>()
                .AsSelf()
                .InstancePerDependency();
            builder
                .RegisterType<ProcessItemManagerHandler>()
                .AsSelf()
                .InstancePerDependency();
            builder.RegisterType<PreProcessItemManagerHandler>()
                .AsSelf()
                .InstancePerDependency();
            builder.RegisterType<CreateItemManagerReceiver>()
                .AsSelf()
                .InstancePerDependency();
            builder.RegisterType<ProcessItemManagerReceiver>()
                .AsSelf().InstancePerDependency();
            builder.RegisterType<PreProcessItemManagerReceiver>()
                .AsSelf().InstancePerDependency();
            builder.RegisterType<RestartIndexingProcessManagersJob>();
        }
        private void registerProcessor(ContainerBuilder builder)
        {
            builder.RegisterType<DefaultProcessorStageExecutorFactory>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();
            // Scans both assemblies and registers every type that implements a closed
            // IProcessorStageExecutor<T> under all its interfaces, so a new executor is picked up
            // without a line of its own here.
            builder.RegisterAssemblyTypes(typeof(Bootstrap).Assembly, typeof(IndexingModule).Assembly)
                .Where(t => t.GetInterfaces().Any(i => i.IsClosedTypeOf(typeof(IProcessorStageExecutor<>))))
                .AsImplementedInterfaces()
                .InstancePerDependency();
            builder.RegisterType<XmlIndexingMetadataOutputStrategy>()
                .AsImplementedInterfaces().SingleInstance();
        }
        private void registerPreProcessor(ContainerBuilder builder)
        {
            // The factory is shared within a lifetime scope, while the executors it may hand out
            // are created per dependency.
            builder.RegisterType<DefaultPreProcessorStageExecutorFactory>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();
            builder.RegisterType<StageResolverHelper>().AsImplementedInterfaces();
            // Registered as itself and its interfaces on one singleton registration, so either way
            // of resolving it yields the same coordinator.
            builder.RegisterType<LocalExecutionCoordinator>().AsSelf().AsImplementedInterfaces().SingleInstance();

            // Pre-processor executors are registered only as their own concrete types, so they
            // must be resolved by class, not by the interface.
            builder.RegisterAssemblyTypes(typeof(Bootstrap).Assembly, ThisAssembly)
                .Where(t => t.HasInterface(typeof(IPreProcessorStageExecutor)))
                .AsSelf()
                .InstancePerDependency();
            // OcrStageExecutor is also exposed through its interfaces, in addition to the concrete
            // type.
            builder.RegisterType<OcrStageExecutor>().AsImplementedInterfaces()
                .AsSelf().InstancePerDependency();
            builder.RegisterType<OcrStageValidator>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<XmlCaptureMetadataImportStrategy>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<PagePreProcessingConfiguration>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<XmlBundleMetadataStrategy>()
                .AsImplementedInterfaces().SingleInstance();
            // The temporary copies an item's file is handed out from.
            builder.RegisterType<WelroMex._Helpers.Filesystem.TemporaryFile>().AsSelf().InstancePerDependency();
            builder.RegisterType<WelroMex._Helpers.Filesystem.TemporaryFileFactory>().AsImplementedInterfaces();
            // Two-step uploads (api/page/ria/upload, then its data) are held in memory between the two calls.
            builder.RegisterType<WelroMex.WebAPI.Commands.Pages.RIA.QueueUploadService>().AsImplementedInterfaces().SingleInstance();
        }
        private void registerBootstrap(ContainerBuilder builder)
        {
            // The singleton Bootstrap receives the IEventBootstrapper named "indexing", which is
            // the SQLite or SQL Server one chosen by the event store provider.
            builder.RegisterType<Bootstrap>()
                .AsSelf().SingleInstance()
                .WithParameter(ResolvedParameter.ForNamed<IEventBootstrapper>("indexing"));
            builder.RegisterType<CachedFilesUpdater>().InstancePerDependency();
        }
        private void registerApplication(ContainerBuilder builder)
        {
            registerApplicationServices(builder);
            registerProcessManagers(builder);
            // MassTransit consumers from the platform assembly are limited to the indexing
            // namespaces and receive the keyed read DbContext, as MediatR handlers do.
            builder.RegisterConsumers(typeof(Bootstrap).Assembly).Where(inIndexing)
                .WithParameter(ResolvedParameter.ForKeyed<DbContext>("indexing"));
            registerReadModel(builder);
            builder.RegisterType<ProcessActionFactory>().AsImplementedInterfaces();
            builder.RegisterType<NotificationsService>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<IndexingNotificationContext>().InstancePerDependency();
            // The singleton gets a 30-second interval through its TimeSpan parameter. Its
            // IMediator parameter is filled with a ScopedMediator rather than the default
            // IMediator registration.
            builder.RegisterType<ClaimKeepAlive>()
                .SingleInstance().WithParameter(TypedParameter.From(TimeSpan.FromSeconds(30)))
                .WithParameter((info, context) => info.ParameterType == typeof(IMediator), (info, context) => context.Resolve<ScopedMediator>())
                .AsSelf();
            builder.RegisterType<ScopedMediator>().AsSelf().InstancePerDependency();
            builder.RegisterType<HistoryDecorator>().InstancePerLifetimeScope();
            // Receives the same named event storage that the configured provider registered, so
            // projections stream from the live event store.
            builder.RegisterType<ProjectionStreamer>().InstancePerDependency()
                .WithParameter(ResolvedParameter.ForNamed<IEventStorage<IDomainEvent>>("indexing"));
            builder.RegisterType<IndexingProjectionStreamerJob>().InstancePerDependency();
            builder.RegisterType<IndexingProcessManagerStreamerJob>().InstancePerDependency();
            builder.RegisterType<IndexingReadFilesUpdaterJob>().InstancePerDependency();
            builder.RegisterType<PreProcessingService>().AsImplementedInterfaces();
            builder.RegisterType<SplitService>().AsImplementedInterfaces();
        }
        private static void registerReadModel(ContainerBuilder builder)
        {
            // Unlike the event store, an unrecognised value here throws nothing; null or "sqlite"
            // chooses SQLite.
            var provider = ConfigurationLoader.Instance["apps:indexing:read:provider"];
            switch (provider)
            {
                case "sqlServer":
                    registerSqlServerReadModel(builder);
                    return;
                case null:
                case "sqlite":
                    registerSqliteReadModel(builder);
                    return;
            }
        }
        private static void registerSqlServerReadModel(ContainerBuilder builder)
        {
            var section = ConfigurationLoader.Instance.GetSection("apps:indexing:read:sqlServer");
            // Builds fresh EF Core SQL Server options from the section's connectionString on each
            // resolve; the read context takes them through the "readModelOptions" name.
            builder.Register(_ => new DbContextOptionsBuilder().UseSqlServer(section["connectionString"]).Options)
                .Named<DbContextOptions>("readModelOptions");

            builder.RegisterType<SqlServerReadBootstrap>()
                .As<IReadBootstrap>().SingleInstance();
            builder.RegisterType<SqlServerProjector>()
                .SingleInstance()
                .As<IReadProjector>();

            builder.Register((context, parameters) => new ConfigureFromConfigurationOptions<SqlServerOptions>(section))
                .As<IConfigureOptions<SqlServerOptions>>();

            // The parameter is matched by type (DbContextOptions or a subtype), not by name. One
            // registration serves both IndexingReadContext and the keyed DbContext, so within a
            // lifetime scope handlers, consumers and other users share a single context.
            builder.RegisterType<IndexingSqlServerReadContext>()
                .WithParameter((info, context) => info.ParameterType.IsAssignableTo<DbContextOptions>(),
                    (info, context) => context.ResolveNamed<DbContextOptions>("readModelOptions"))
                .InstancePerLifetimeScope()
                .As<IndexingReadContext>()
                .Named<DbContext>("indexing");
        }
        private static void registerSqliteReadModel(ContainerBuilder builder)
        {
            // Named so the options builder and SqliteReadBootstrap resolve the same file path.
            builder.Register(context => context.Resolve<IPathResolverHelper>().Resolve(InternalReadDb))
                .Named<string>("readDbFile");

            // Produces options like "Data Source=<resolved read-320.db3 path>;" for the SQLite
            // read context.
            builder.Register(context =>
                    new DbContextOptionsBuilder().UseSqlite($"Data Source={context.ResolveNamed<string>("readDbFile")};")
                        .Options)
                .Named<DbContextOptions>("readModelOptions");

            builder.RegisterType<SqliteReadBootstrap>()
                .WithParameter((info, context) => info.Name == "dbFile",
                    (info, context) => context.ResolveNamed<string>("readDbFile"))
                .As<IReadBootstrap>().SingleInstance();
            // Every string constructor parameter receives the read connection string. It is
            // rebuilt from the same constant rather than from readDbFile, so it still points at
            // the same file.
            builder.RegisterType<SqliteProjector>()
                .SingleInstance()
                .WithParameter((info, context) => info.ParameterType == typeof(string),
                    (info, context) =>
                        $"Data Source={context.Resolve<IPathResolverHelper>().Resolve(InternalReadDb)};")
                .As<IReadProjector>();
            // Same sharing as the SQL Server context: one instance per lifetime scope, exposed
            // both as IndexingReadContext and as the "indexing" DbContext.
            builder.RegisterType<IndexingSqliteReadContext>()
                .WithParameter((info, context) => info.ParameterType.IsAssignableTo<DbContextOptions>(),
                    (info, context) => context.ResolveNamed<DbContextOptions>("readModelOptions"))
                .InstancePerLifetimeScope()
                .As<IndexingReadContext>()
                .Named<DbContext>("indexing");
        }
        private static void registerApplicationServices(ContainerBuilder builder)
        {
            // These services use Autofac's default lifetime, so every resolution creates a new
            // instance.
            builder.RegisterType<QueueService>().AsImplementedInterfaces();
            builder.RegisterType<MessageIndexer>().AsImplementedInterfaces();
            builder.RegisterType<MergeService>().AsImplementedInterfaces();
        }
        private void registerDomain(ContainerBuilder builder)
        {
            registerDomainServices(builder);
            registerProcessManagers(builder);
        }
        private void registerDomainServices(ContainerBuilder builder)
        {
            // ItemService is registered only as itself, so callers must depend on the concrete
            // class.
            builder.RegisterType<ItemService>().AsSelf();
        }
    }
}
