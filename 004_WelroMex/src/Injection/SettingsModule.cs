using System.IO.Abstractions;
using Autofac;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using WelroMex.Administration;
using WelroMex.Models;

namespace WelroMex.Injection
{
    public class SettingsModule : Module
    {
        /// <summary>
        /// App-relative paths; SettingsManager is handed them unresolved.
        /// </summary>
        private const string SettingsFilePath = "~/App_Data/settings.xml";
        private const string SettingsBackupPath = "~/App_Data/Backups/Settings";
        private const string DefaultSettingsPath = "~/App_Data/default-settings.xml";

        protected override void Load(ContainerBuilder builder)
        {
            //load settings file
            builder
                .Register(context => new SettingsManager(SettingsFilePath,
                                                         SettingsBackupPath,
                                                         context.Resolve<IFileSystem>(),
                                                         DefaultSettingsPath))
                .SingleInstance();

            // Per dependency, so every consumer reads whatever Cached holds at resolve time
            // instead of a snapshot frozen at first use.
            builder
                .Register(cont => cont.Resolve<SettingsManager>().Cached)
                .As<SettingsModel>()
                .InstancePerDependency();

            // Read from the static on every resolve, so the value must be set by Startup before
            // anything depending on LicenseDataModel is resolved.
            builder
                .Register(cont => Startup.LicenseData)
                .As<LicenseDataModel>()
                .InstancePerDependency();
        }
    }
}
