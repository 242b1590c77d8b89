/*
 * Registers the SMTP feature with Autofac: message handlers, server, mail service, rule executor,
 * storage, condition and action factories, action runners and the processor job. Two named values
 * are shared. The "smtp.db" connection string goes to the handlers and the SQLite message
 * repository, and the "smtp.storage" directory goes to the filesystem message store. Both are
 * built from App_Data paths through IPathResolverHelper whenever they are resolved, so
 * registration order within Load is free.
 */
using Autofac;
using Autofac.Core;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.SMTP;
using PriraTor.WebApps.SMTP.Infrastructure.SmtpServer;
using PriraTor.WebApps.SMTP.Rules;
using PriraTor.WebApps.SMTP.Rules.Actions;
using PriraTor.WebApps.SMTP.Rules.Conditions;
using PriraTor.WebApps.SMTP.Storage;
using WelroMex.Infrastructure.Scheduler;
using System.IO.Abstractions;

namespace WelroMex.Injection
{
    public class SmtpModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Only the handlers of the SMTP namespaces (the assembly holds every platform area), and
            // each receives the message database connection string.
            builder.RegisterMediatrHandlers(typeof(ReceivedMessage).Assembly, type => type.Namespace?.StartsWith(typeof(ReceivedMessage).Namespace) ?? false)
                .WithParameter(ResolvedParameter.ForNamed<string>("smtp.db"));

            builder.RegisterType<Administration.SettingsSmtpConfiguration>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<Server>()
                .SingleInstance()
                .AsSelf();

            builder.RegisterType<MailService>()
                .SingleInstance()
                .As<IMailService>();

            builder.RegisterType<RuleExecutor>()
                .SingleInstance()
                .AsImplementedInterfaces();

            // The factory and storage are per dependency, so each consumer gets its own object,
            // unlike the singleton services above.
            builder.RegisterType<SmtpStorageFactory>()
                .InstancePerDependency()
                .AsImplementedInterfaces();

            builder.RegisterType<SmtpStorage>()
                .InstancePerDependency()
                .AsSelf();
            
            // The directory is obtained through the IFileSystem from System.IO.Abstractions rather
            // than System.IO, so whichever IFileSystem the container holds decides what backs the
            // message files.
            builder.Register<DirectoryInfoBase>(context => (DirectoryInfoBase)context.Resolve<IFileSystem>().DirectoryInfo.FromDirectoryName(context.Resolve<IPathResolverHelper>().Resolve("~/App_Data/_internal/SMTP/messages")))
                .Named<DirectoryInfoBase>("smtp.storage");
            
            builder.Register<string>(context => $"Data Source={context.Resolve<IPathResolverHelper>().Resolve("~/App_Data/_internal/SMTP/messages.db3")}")
                .Named<string>("smtp.db");

            // ForKeyed with a string key matches the Named registration above, because Autofac
            // names are string keys.
            builder.RegisterType<FilesystemMessageStore>()
                .AsImplementedInterfaces()
                .SingleInstance()
                .WithParameter(ResolvedParameter.ForKeyed<DirectoryInfoBase>("smtp.storage"));

            // A single single-instance registration exposed both as itself and as its interfaces,
            // so asking either way returns the same object.
            builder.RegisterType<SqliteMessageRespository>()
                .AsSelf()
                .AsImplementedInterfaces()
                .SingleInstance()
                .WithParameter(ResolvedParameter.ForNamed<string>("smtp.db"));
            
            // The context passed to this delegate is only valid during this resolution, so a
            // lasting IComponentContext is resolved and captured instead. A resolved object that
            // is not an IActionRunner fails the cast with InvalidCastException.
            builder.Register<System.Func<System.Type, IActionRunner>>(context =>
            {
                var scope = context.Resolve<IComponentContext>();
                return type => (IActionRunner)scope.Resolve(type);
            });

            builder.RegisterType<ResolvingActionFactory>()
                .AsImplementedInterfaces()
                .SingleInstance();
            registerRunners(builder);

            builder.RegisterType<ConditionFactory>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // No lifetime is given, so each resolution creates a new job.
            builder.RegisterType<SmtpProcessorJob>()
                .AsSelf();
        }
        
        private static void registerRunners(ContainerBuilder builder)
        {
            // Indexing runners are created per resolution, while relay and delete runners are
            // shared singletons.
            builder.RegisterType<IndexingActionRunner>()
                .InstancePerDependency()
                .AsImplementedInterfaces();

            builder.RegisterType<RelayActionRunner>()
                .SingleInstance()
                .AsImplementedInterfaces();

            builder.RegisterType<DeleteActionRunner>()
                .SingleInstance()
                .AsImplementedInterfaces();
        }
    }
}
