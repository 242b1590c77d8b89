/*
 * Registers settings, administration migrations and license data. A single SettingsManager is
 * built from the App_Data settings, backup and default-settings paths together with the resolved
 * file system. Each SettingsModel request returns the manager's Cached value. Administration
 * migration runners and their version resolver are registered under one name and combined into a
 * named Migrator.
 */
using System.Collections.Generic;
using System.IO.Abstractions;
using Autofac;
using PriraTor.Migrations.Runners;
using PriraTor.WebApps.Administration.Infrastructure.Legacy.Migrations;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using WelroMex.Administration;
using WelroMex.Models;

namespace WelroMex.Injection
{
    public class SettingsModule : Module
    {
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

            // InstancePerDependency reads Cached on every resolve, so a consumer gets whatever the
            // manager holds at that moment rather than a value fixed at first use.
            builder
                .Register(cont => cont.Resolve<SettingsManager>().Cached)
                .As<SettingsModel>()
                .InstancePerDependency();

            // The administration migrations of PriraTor.WebApps.Administration.Infrastructure, run by Startup up to the version it names; the
            // version is kept in settings.xml.
            builder.RegisterType<AdministrationVersionResolver>()
                .Named<IMigrationVersionResolver>("administration");
            // Each type in that assembly assignable to MigrationRunnerBase is registered under the
            // same name, so resolving the named IEnumerable returns all of them.
            builder.RegisterAssemblyTypes(typeof(AdministrationVersionResolver).Assembly)
                .AssignableTo<MigrationRunnerBase>()
                .Named<MigrationRunnerBase>("administration");
            builder
                .Register(context => new Migrator(context.ResolveNamed<IMigrationVersionResolver>("administration"),
                                                  context.ResolveNamed<IEnumerable<MigrationRunnerBase>>("administration")))
                .Named<Migrator>("administration");

            // Reads the static Startup.LicenseData afresh on each resolve.
            builder
                .Register(cont => Startup.LicenseData)
                .As<LicenseDataModel>()
                .InstancePerDependency();
        }
    }
}
