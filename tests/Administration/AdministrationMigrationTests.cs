/*
 * Checks that the administration version resolver reads and writes its version in a settings.xml
 * under a per-test temp root, and that the migrator runs a migration chain up to a target version
 * just once. The class is also the path resolver the version resolver is built with: it maps
 * "~/..." paths under that root. The constructor creates App_Data before building the resolver,
 * and Dispose deletes the whole root after each test. One test captures the migration's log events
 * in a list to count how many times the migration ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using PriraTor.Libraries.Testing.Serilog.XunitSink;
using PriraTor.Migrations.Runners;
using PriraTor.WebApps.Administration.Infrastructure.Legacy.Migrations;
using PriraTor.WebApps.Administration.Infrastructure.Legacy.Migrations.Runners;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;
using Xunit.Abstractions;

namespace WelroMex.Tests.Administration
{
    /// <summary>
    /// The administration version kept in App_Data/settings.xml and the migrator that runs the chain up to it.
    /// </summary>
    // In one collection with the other LoggerTest classes, so the global logger is the running test's.
    [Collection("site")]
    public class AdministrationMigrationTests : LoggerTest, IDisposable, IPathResolverHelper
    {
        /// <summary>
        /// The Guid in the folder name keeps each test instance's files apart from every other run.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "migration-tests-" + Guid.NewGuid().ToString("N"));
        private readonly AdministrationVersionResolver _resolver;

        /// <summary>
        /// App_Data must exist before any test writes settings.xml, since File.WriteAllText does
        /// not create folders.
        /// </summary>
        public AdministrationMigrationTests(ITestOutputHelper output) : base(output)
        {
            Directory.CreateDirectory(Path.Combine(_root, "App_Data"));
            _resolver = new AdministrationVersionResolver(this);
        }

        /// <summary>
        /// Trimming both '~' and '/' matters: "~/App_Data/settings.xml" becomes
        /// "App_Data/settings.xml", whereas a leading '/' would make the second argument rooted on
        /// Unix and Path.Combine would then drop _root.
        /// </summary>
        public string Resolve(string path) => Path.Combine(_root, path.TrimStart('~', '/'));

        private string SettingsFile => Resolve("~/App_Data/settings.xml");

        /// <summary>
        /// Recursive delete removes settings.xml and App_Data together with the root.
        /// </summary>
        public void Dispose() => Directory.Delete(_root, true);

        [Fact]
        public void ReadsAndWritesTheMigrationElement()
        {
            File.WriteAllText(SettingsFile, "<SettingsModel><GeneralSettings /></SettingsModel>");
            // A settings file with no migration element reads as no version rather than failing.
            Assert.Null(_resolver.CurrentVersion());

            _resolver.Update("000000000000");

            Assert.Equal("000000000000", _resolver.CurrentVersion());
            // Writing the version keeps the elements already in the file.
            Assert.Contains("<GeneralSettings />", File.ReadAllText(SettingsFile));
        }

        [Fact]
        public void MissingFileReadsAsNoVersionAndCannotBeUpdated()
        {
            Assert.Null(_resolver.CurrentVersion());
            // Reading and updating differ on a missing file: reading gives null, updating throws.
            Assert.Throws<FileNotFoundException>(() => _resolver.Update("000000000000"));
        }

        [Fact]
        public void OtherRootIsRefused()
        {
            File.WriteAllText(SettingsFile, "<Settings />");

            // Only a SettingsModel root is accepted, so another root makes the update throw.
            Assert.Throws<XmlException>(() => _resolver.Update("000000000000"));
        }

        [Fact]
        public async Task InitialMigrationRunsOnce()
        {
            File.WriteAllText(SettingsFile, "<SettingsModel />");
            var events = new List<LogEvent>();
            // Debug is the minimum level so that debug-level messages from the migration also
            // reach the list.
            var logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(new ListSink(events)).CreateLogger();
            var migrator = new Migrator(_resolver, new MigrationRunnerBase[] { new _000000000000_InitialMigration(logger) });

            await migrator.Run("000000000000", CancellationToken.None);
            // The second run finds the stored version already at the target and runs nothing.
            await migrator.Run("000000000000", CancellationToken.None);

            // One event across both runs shows that the migration body ran only once.
            Assert.Single(events);
            Assert.Equal("000000000000", _resolver.CurrentVersion());
            // A target version that no runner in the chain reaches is refused.
            await Assert.ThrowsAsync<InvalidOperationException>(() => migrator.Run("999999999999", CancellationToken.None));
        }

        private class ListSink : ILogEventSink
        {
            private readonly List<LogEvent> _events;

            public ListSink(List<LogEvent> events) => _events = events;

            public void Emit(LogEvent logEvent) => _events.Add(logEvent);
        }
    }
}
