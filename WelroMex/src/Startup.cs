/*
 * Runs the application's one-time setup. The static constructor loads settings, starts logging and
 * runs the administration migration. It then reloads settings, creates the internal data folders
 * and brings up each component's storage, the message server and the bootstraps, blocking on every
 * async step. Configure loads an optional license file and pushes it to the capture facade and two
 * pool updaters. It then reads the authentication mode from web.config and starts the scheduler.
 */
namespace WelroMex
{
    using Autofac;
    using Microsoft.Extensions.Configuration;
    using PriraTor.Migrations.Runners;
    using PriraTor.WebApps.Administration;
    using PriraTor.WebApps.Authentication;
    using PriraTor.WebApps.Capture;
    using PriraTor.WebApps.Capture.Throughput;
    using PriraTor.WebApps.Core;
    using PriraTor.WebApps.Forms;
    using PriraTor.WebApps.Indexing.Throughput;
    using PriraTor.WebApps.Licensing;
    using PriraTor.WebApps.SMTP.Infrastructure.SmtpServer;
    using PriraTor.WebApps.SMTP.Storage;
    using WelroMex.Administration;
    using WelroMex.Injection;
    using WelroMex.Infrastructure.Scheduler;
    using WelroMex.Logging;
    using WelroMex.Models;
    using Serilog;
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Configuration;
    using System.Web.Hosting;
    using System.Web.Http;
    using System.Web.Mvc;
    using System.Web.Routing;
    using System.Web.Security;

    public static class ConfigurationLoader
    {
        /// <summary>
        /// The JSON file is optional, so a missing file gives an empty configuration instead of an
        /// error.
        /// </summary>
        public static void Build()
        {
            var builder = new Microsoft.Extensions.Configuration.ConfigurationBuilder();
            builder.AddJsonFile("App_Data/appsettings.json", optional: true);

            Instance = builder.Build();
        }

        public static Microsoft.Extensions.Configuration.IConfigurationRoot Instance { get; private set; }
    }

    public class Startup
    {
        /// <summary>
        /// The license fields keep their defaults unless Configure finds and loads a license file.
        /// </summary>
        public static LicenseDataModel LicenseData = new LicenseDataModel();
        public static UserGroupCache GroupCache = new UserGroupCache();
        public static AuthenticationMode CurrentAuthenticationMode;
        public static CurrentlyProcessingFiles CurrentlyProcessingFiles = new CurrentlyProcessingFiles();

        private static string logLayout = "${longdate}|${level:uppercase=true}|${logger}|${message}${onexception:${newline}EXCEPTION OCCURED\\:${newline}${exception:format=tostring}}";

        /// <summary>
        /// Field initializers run before the static constructor body, so this instance is resolved
        /// from the container before settings are first loaded.
        /// </summary>
        private static readonly SettingsManager SettingsManager = Resolver.Container.Resolve<SettingsManager>();

        public static PriraTor.WebApps.Administration.Infrastructure.Models.SettingsModel AppSetting => SettingsManager.Cached;

        static Startup()
        {
            // Each async step is blocked on until it completes, so the constructor finishes only
            // after all of them. An exception from any step surfaces as a type initialization
            // failure of Startup.
            SettingsManager.Load().GetAwaiter().GetResult();
            Logger.BootstrapLogger();

            migrate().ConfigureAwait(false).GetAwaiter().GetResult();
            SettingsManager.Load().ConfigureAwait(false).GetAwaiter().GetResult();

            bootstrapComponents().GetAwaiter().GetResult();
        }

        private static async Task migrate()
        {
            // The array holds a single migration task, so WhenAll waits on just that run.
            await Task.WhenAll(new Task[]
            {
                Resolver.Container.ResolveNamed<Migrator>("administration").Run("000000000000", CancellationToken.None)
            });
        }

        private static async Task bootstrapComponents()
        {
            // When MapPath yields null, the throw stops startup with an explicit error.
            // CreateDirectory also makes missing parents and does nothing for existing folders, so
            // repeating this on restart is harmless.
            Directory.CreateDirectory(HostingEnvironment.MapPath("~/App_Data/_internal") ?? throw new InvalidOperationException("Invalid internal path"));
            Directory.CreateDirectory(HostingEnvironment.MapPath("~/App_Data/_internal/files") ?? throw new InvalidOperationException("Invalid internal path"));
            Directory.CreateDirectory(HostingEnvironment.MapPath("~/App_Data/_internal/indexing") ?? throw new InvalidOperationException("Invalid internal path"));
            Directory.CreateDirectory(HostingEnvironment.MapPath("~/App_Data/_internal/capture") ?? throw new InvalidOperationException("Invalid internal path"));
            Directory.CreateDirectory(HostingEnvironment.MapPath("~/App_Data/_internal/payments") ?? throw new InvalidOperationException("Invalid internal path"));
            Directory.CreateDirectory(HostingEnvironment.MapPath("~/App_Data/_internal/smtp") ?? throw new InvalidOperationException("Invalid internal path"));
            Directory.CreateDirectory(HostingEnvironment.MapPath("~/App_Data/_internal/forms") ?? throw new InvalidOperationException("Invalid internal path"));
            Infrastructure.FileDb.Bootstrap();

            // Each await completes before the next starts, so these steps run strictly in this
            // order, and a failure skips the rest.
            await Resolver.Container.ResolveNamed<Migrator>("administration").Run("000000000000", CancellationToken.None);
            await Resolver.Container.Resolve<PriraTor.WebApps.Capture.Throughput.Bootstrap>().CreateOrUpgradeDb();
            await Resolver.Container.Resolve<PriraTor.WebApps.Payments.Transactions.Migrations.Migrator>().Migrate();
            await Resolver.Container.Resolve<SqliteMessageRespository>().CreateOrUpdateDb();
            await Resolver.Container.Resolve<Server>().Start(CancellationToken.None);
            await Resolver.Container.Resolve<QuotaRepository>().Migrate();
            await Resolver.Container.Resolve<PriraTor.WebApps.Forms.Throughput.ThroughputRepository>().Migrate();
            await Resolver.Container.Resolve<PriraTor.WebApps.Forms.Bootstrap>().Run();
            await Resolver.Container.Resolve<PriraTor.WebApps.Indexing.Bootstrap>().Run(CancellationToken.None);
        }

        public static void Configure()
        {
            // Without a license file this whole block is skipped, and the pools and license data
            // keep their previous state.
            string licenseFilePath = HostingEnvironment.MapPath("~/App_Data/license.xml");

            if (licenseFilePath != null && File.Exists(licenseFilePath))
            {
                var licenseManager = Resolver.Container.Resolve<ILicenseManager>();

                using (var filestream = new FileStream(licenseFilePath, FileMode.Open))
                {
                    licenseManager.Load(filestream);
                }

                Resolver.Container.Resolve<ICaptureFacade>().UpdatePools(licenseManager.License, CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult();
                Resolver.Container.Resolve<IPoolUpdater>().Update(licenseManager.License, CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult();
                Resolver.Container.Resolve<PriraTor.WebApps.Forms.Throughput.IPoolUpdater>().Update(licenseManager.License, CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult();

                LicenseData.License = licenseManager.License;
                LicenseData.Status = licenseManager.Status;
            }

            // The mode is read once here, so later web.config edits do not change this field until
            // the next start.
            CurrentAuthenticationMode = ((AuthenticationSection)WebConfigurationManager.
                OpenWebConfiguration("~").GetSection("system.web/authentication")).Mode;

            // Turns off the Expect: 100-continue handshake for outgoing requests managed by
            // ServicePointManager in this process.
            ServicePointManager.Expect100Continue = false;

            // Started last, after the license data and authentication mode are set; the call
            // blocks until Start completes.
            Resolver.Container.Resolve<Scheduler>().Start(CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult();
            Log.Information("Application Started");
        }
    }
}
