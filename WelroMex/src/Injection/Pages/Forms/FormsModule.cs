/*
 * Autofac module that wires the forms subsystem: an event-sourced domain on a SQLite event file, a
 * SQLite read model and two process managers sharing one database. It also registers throughput
 * handlers, document generators, output strategies, and filesystem storage for templates,
 * submissions, stored forms and sessions. Parts are linked by named registrations: the name
 * "forms" selects the repository, unit of work, identity map and event storage, while string names
 * such as "forms.db.events" carry paths or connection strings. App-relative "~/" paths become real
 * paths through IPathResolverHelper when a component is resolved, not when the module loads.
 */
using System.IO.Abstractions;
using System.Reflection;
using Autofac;
using Autofac.Core;
using Autofac.Features.AttributeFilters;
using WelroMex.API.Pages.Forms.Notifications;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Common.Util;
using PriraTor.WebApps.Forms;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Generators;
using PriraTor.WebApps.Forms.Generators.PDF;
using PriraTor.WebApps.Forms.Notifier;
using PriraTor.WebApps.Forms.Output.Items;
using PriraTor.WebApps.Forms.Process_Managers;
using PriraTor.WebApps.Forms.ReadModel;
using PriraTor.WebApps.Forms.Sessions;
using PriraTor.WebApps.Forms.Sessions.Commands;
using PriraTor.WebApps.Forms.Throughput;
using PriraTor.WebApps.Generation;
using PriraTor.WebApps.Infrastructure.EventStore.Sqlite;
using WelroMex.Infrastructure;
using WelroMex.Infrastructure.EventStore;
using WelroMex.MVC.Shared.Fields;
using MediatR;
using IIdentityMap = PriraTor.WebApps.Common.Infrastructure.EventStore.IIdentityMap<PriraTor.WebApps.Common.Domain.IDomainEvent>;
using IRepository = PriraTor.WebApps.Common.Infrastructure.EventStore.IRepository<PriraTor.WebApps.Common.Domain.IDomainEvent>;
using IUnitOfWork = PriraTor.WebApps.Common.Domain.IEventStoreUnitOfWork<PriraTor.WebApps.Common.Domain.IDomainEvent>;
using Repository = PriraTor.WebApps.Common.Infrastructure.EventStore.Repository<PriraTor.WebApps.Common.Domain.IDomainEvent>;
using EventStorage = PriraTor.WebApps.Infrastructure.EventStore.Sqlite.SqliteEventStorage<PriraTor.WebApps.Common.Domain.IDomainEvent>;
using IdentityMap = PriraTor.WebApps.Common.Infrastructure.EventStore.IdentityMap<PriraTor.WebApps.Common.Domain.IDomainEvent>;
using UnitOfWork = PriraTor.WebApps.Common.Infrastructure.EventStore.EventStoreUnitOfWork<PriraTor.WebApps.Common.Domain.IDomainEvent>;

namespace WelroMex.Injection.Pages.Forms;

public class FormsModule : Autofac.Module
{
    /// <summary>
    /// Only StoredFormPath is handed over still in "~/" form; the other paths go through
    /// IPathResolverHelper.Resolve first. The three connection strings prepend "Data Source=",
    /// while the events path is passed bare, so event storage and its bootstrapper receive a file
    /// path.
    /// </summary>
    private const string ThroughputDbPath              = "~/App_Data/_internal/Forms/throughput.db3";
    private const string EventsDbPath                  = "~/App_Data/_internal/Forms/events.db3";
    private const string ReadDbPath                    = "~/App_Data/_internal/Forms/read.db3";
    private const string ProcessManagerDbPath          = "~/App_Data/_internal/Forms/processManager.db3";
    private const string StoredFormPath                = "~/App_Data/_internal/Forms/stored";
    private const string StoredSessionPath             = "~/App_Data/_internal/Forms/sessions";

    /// <summary>
    /// Named parameters are looked up at resolve time, so the helper calls need not follow
    /// dependency order; order matters only where a service is registered twice, as the throughput
    /// handlers are.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterModule<FilesystemTemplateModule>();
        builder.RegisterModule<FilesystemSubmissionModule>();
        builder.RegisterType<FormMetadataFactory>().AsImplementedInterfaces().SingleInstance();

        registerDomain(builder);
        registerRead(builder);
        registerOutputs(builder);
        registerGenerators(builder);
        registerFormStorage(builder);
        registerSessionStorage(builder);

        // A new EmailSender per resolve means SMTP settings are read from SettingsManager.Cached
        // at that moment, since EmailSender copies them in its constructor.
        builder.RegisterType<EmailSender>().As<IEmailSender>().InstancePerDependency();
        builder.RegisterType<TokenGenerator>().SingleInstance();
        builder.RegisterType<FormsNotifier>().As<IFormsNotifier>().InstancePerDependency();
        registerThroughput(builder);

        // The bootstrapper gets the bare events path and is reachable only by the name "forms",
        // which Bootstrap requests below; an unnamed resolve of SqliteEventBootstrapper would
        // fail.
        builder.RegisterType<SqliteEventBootstrapper>()
               .WithParameter(ResolvedParameter.ForNamed<string>("forms.db.events"))
               .Named<SqliteEventBootstrapper>("forms");

        builder.RegisterType<Bootstrap>()
               .WithParameter(ResolvedParameter.ForNamed<SqliteEventBootstrapper>("forms"));
    }

    private void registerFormStorage(ContainerBuilder builder)
    {
        // TypedParameter matches the constructor's string parameter by type, so the repository
        // receives the unresolved "~/" path.
        builder.RegisterType<FilesystemFormStorageRepository>()
               .WithParameter(TypedParameter.From(StoredFormPath))
               .AsImplementedInterfaces()
               .InstancePerDependency();
    }

    private void registerSessionStorage(ContainerBuilder builder)
    {
        // The DirectoryInfoBase argument is built on each resolve from the resolved session path,
        // through whatever IFileSystem is registered.
        builder.RegisterType<DirectSessionService>()
               .WithParameter((info, context) => info.ParameterType == typeof(DirectoryInfoBase),
                              (info, context) => context.Resolve<IFileSystem>().DirectoryInfo.FromDirectoryName(context.Resolve<IPathResolverHelper>().Resolve(StoredSessionPath)))
               .AsImplementedInterfaces()
               .InstancePerDependency();
    }

    private void registerRead(ContainerBuilder builder)
    {
        // Not a single instance, so the string is rebuilt on each resolve; the same name is also
        // offered to every forms MediatR handler in registerDomain.
        builder.Register(context => $"Data Source={context.Resolve<IPathResolverHelper>().Resolve(ReadDbPath)}")
               .Named<string>("forms.db.read.connectionString");


        // Registered as its concrete type only, with the read database and the same named event
        // storage the forms unit of work writes through.
        builder.RegisterType<SqliteReadModel>()
               .WithParameter(ResolvedParameter.ForNamed<string>("forms.db.read.connectionString"))
               .WithParameter(ResolvedParameter.ForNamed<IEventStorage<IDomainEvent>>("forms"));
    }

    private void registerDomain(ContainerBuilder builder)
    {
        // Cached after first resolve; EventStorage and SqliteEventBootstrapper both take this bare
        // path.
        builder.Register(context => context.Resolve<IPathResolverHelper>().Resolve(EventsDbPath))
               .Named<string>("forms.db.events")
               .SingleInstance();
        // Repository
        builder.RegisterType<Repository>()
               .Named<IRepository>("forms")
               .WithParameter(ResolvedParameter.ForNamed<IUnitOfWork>("forms"))
               .InstancePerDependency();

        // Resolving the named repository builds a chain: Repository takes UnitOfWork "forms",
        // which takes EventStorage and IdentityMap "forms". Every link is per dependency, so no
        // unit of work or identity map instance is shared between two resolved repositories.
        builder.RegisterType<IdentityMap>()
               .Named<IIdentityMap>("forms")
               .InstancePerDependency();

        builder.RegisterType<UnitOfWork>()
               .Named<IUnitOfWork>("forms")
               .WithParameter(ResolvedParameter.ForNamed<IEventStorage<IDomainEvent>>("forms"))
               .WithParameter(ResolvedParameter.ForNamed<IIdentityMap>("forms"))
               .InstancePerDependency();

        builder.RegisterType<EventStorage>()
               .Named<IEventStorage<IDomainEvent>>("forms")
               .WithParameter(ResolvedParameter.ForNamed<string>("forms.db.events"))
               .InstancePerDependency();

        // Every forms handler is offered the named repository and the read connection string.
        // Handlers that have no such parameter ignore them.
        builder.RegisterMediatrHandlers(typeof(CreateSessionCommand).Assembly, isFormsHandler)
               .WithParameter(ResolvedParameter.ForNamed<IRepository>("forms"))
               .WithParameter(ResolvedParameter.ForNamed<string>("forms.db.read.connectionString"));

        registerProcessManagers(builder);
    }

    /// <summary>
    /// The platform is one assembly, so each registration of its handlers keeps to the namespaces of
    /// its own part.
    /// </summary>
    private static bool isFormsHandler(System.Type type) =>
        type.Namespace != null && type.Namespace.StartsWith("PriraTor.WebApps.Forms") && !isThroughputHandler(type);

    /// <summary>
    /// Prefix match: "PriraTor.WebApps.Forms.Throughput" and its sub-namespaces count as throughput
    /// and are left out of isFormsHandler, while "PriraTor.WebApps.Forms.Sessions" counts only as
    /// forms. Types with no namespace match neither.
    /// </summary>
    private static bool isThroughputHandler(System.Type type) =>
        type.Namespace != null && type.Namespace.StartsWith("PriraTor.WebApps.Forms.Throughput");

    private static void registerProcessManagers(ContainerBuilder builder)
    {
        // One connection string serves both process-manager contexts, so submission and payment
        // state share one file; each context is a single instance, so the string is built once per
        // context.
        builder.Register(context => $"Data Source={context.Resolve<IPathResolverHelper>().Resolve(ProcessManagerDbPath)}")
               .Named<string>("forms.db.processManager.connectionString");

        builder.RegisterType<SubmissionProcessManagerReceiver>()
               .SingleInstance();
        // AsSelf with AsImplementedInterfaces lets the same singleton be resolved by its class or
        // by any of its interfaces.
        builder.RegisterType<SubmissionProcessManagerContext>()
               .WithParameter(ResolvedParameter.ForNamed<string>("forms.db.processManager.connectionString"))
               .SingleInstance()
               .AsSelf()
               .AsImplementedInterfaces();

        builder.RegisterType<PaymentProcessManagerReceiver>()
               .SingleInstance();
        builder.RegisterType<PaymentProcessManagerContext>()
               .WithParameter(ResolvedParameter.ForNamed<string>("forms.db.processManager.connectionString"))
               .SingleInstance()
               .AsSelf()
               .AsImplementedInterfaces();
    }

    private void registerThroughput(ContainerBuilder builder)
    {
        // A single instance shared by ThroughputRepository and every throughput handler.
        builder.Register(context => $"Data Source={context.Resolve<IPathResolverHelper>().Resolve(ThroughputDbPath)}")
               .SingleInstance()
               .Named<string>("forms.throughput.connection");


        builder.RegisterType<ThroughputRepository>()
               .WithParameter(ResolvedParameter.ForNamed<string>("forms.throughput.connection"))
               .AsImplementedInterfaces()
               .AsSelf()
               .InstancePerDependency();

        // Both calls register the throughput handlers; the later registration, with the connection,
        // wins.
        builder.RegisterMediatrHandlers(typeof(IThroughputRepository).Assembly, isThroughputHandler);

        builder.RegisterMediatrHandlers(typeof(ThroughputRepository).Assembly, isThroughputHandler)
               .WithParameter(ResolvedParameter.ForNamed<string>("forms.throughput.connection"));

        // No lifetime is given here or below, so Autofac's default of a new instance per
        // dependency applies.
        builder.RegisterType<PoolUpdater>()
               .AsImplementedInterfaces();

        builder.RegisterType<QuotaFacade>()
               .AsImplementedInterfaces();
    }

    private static void registerGenerators(ContainerBuilder builder)
    {
        // Each concrete type in the generator assembly that implements IGeneratorStrategy becomes
        // a single instance reachable by its own class, not through IGeneratorStrategy.
        builder.RegisterAssemblyTypes(Assembly.GetAssembly(typeof(IGeneratorStrategy)))
               .Where(t => t.IsAssignableTo<IGeneratorStrategy>())
               .AsSelf()
               .SingleInstance();
        builder.RegisterType<AutofacGeneratorStrategySelector>()
               .AsImplementedInterfaces()
               .InstancePerDependency();

        builder.RegisterType<PdfGenerator>()
               .AsSelf()
               .SingleInstance();
    }

    private static void registerOutputs(ContainerBuilder builder)
    {
        // AutofacOutputRunner serves the non-generic IOutputStrategy, while the scan below
        // registers each class closing IOutputStrategy<> against its interfaces.
        builder.RegisterType<AutofacOutputRunner>()
               .As<PriraTor.WebApps.Forms.Output.IOutputStrategy>()
               .InstancePerDependency();

        builder.RegisterAssemblyTypes(Assembly.GetAssembly(typeof(PriraTor.WebApps.Forms.Output.IOutputStrategy<>)))
               .Where(t => t.IsClosedTypeOf(typeof(PriraTor.WebApps.Forms.Output.IOutputStrategy<>)))
               .AsImplementedInterfaces()
               .InstancePerDependency();

        // IOutputItemRunner here is the non-generic interface; typed runners are the
        // IOutputItemRunner<> closures found by the scan below.
        builder.RegisterType<AutofacOutputItemRunner>()
               .As<IOutputItemRunner>()
               .InstancePerDependency();

        // The runners also implement IOutputItemRunner, which stays served by AutofacOutputItemRunner.
        builder.RegisterAssemblyTypes(Assembly.GetAssembly(typeof(IOutputItemRunner)))
               .Where(t => t.IsClosedTypeOf(typeof(IOutputItemRunner<>)))
               .AsImplementedInterfaces()
               .PreserveExistingDefaults()
               .InstancePerDependency();
    }
}
