/*
 * Starts a PriraTorServerStandIn on a free port with its data under a temporary folder unique to
 * each test instance. The test then drives PriraTorServerUploadFacade and
 * PriraTorServerDownloadFacade through a PriraTorServerService built over the in-memory Settings
 * class. The constructor starts the server before the test runs, and Dispose stops it and removes
 * the whole folder. The test builds a pool of an unreachable member, a disabled member and the
 * running server, uploads and fetches by pool id, and then checks the refusals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Libraries.Testing.Serilog.XunitSink;
using PriraTor.WebApps.Integrations.PriraTor;
using Stubs.PriraTorServer;
using WelroMex.PriraTorServer;
using WelroMex.Tests.Harness;
using Xunit;
using Xunit.Abstractions;

namespace WelroMex.Tests.Integrations
{
    /// <summary>
    /// The upload and download facades the indexing stages use, on a PriraTor server stand-in with the route
    /// Letters: a pool's members stand in for each other in order, disabled and unreachable ones are passed over.
    /// </summary>
    // In one collection with the other LoggerTest classes, so the global logger is the running test's.
    [Collection("site")]
    public class PriraTorServerFacadeTests : LoggerTest, IDisposable
    {
        /// <summary>
        /// The GUID-named folder keeps runs apart: the server keeps its files in the "server"
        /// subfolder and the test writes its outgoing files to "out".
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), "prirator-" + Guid.NewGuid().ToString("N"));
        private readonly PriraTorServerStandIn _server;

        public PriraTorServerFacadeTests(ITestOutputHelper output) : base(output)
        {
            _server = new PriraTorServerStandIn(SiteFixture.freePort(), Path.Combine(_data, "server"));
            // The route and its folder are both Letters, so uploads to the route land in
            // folders/Letters under the server data, and the test asserts on that folder directly.
            _server.AddRoute("Letters", "Letters");
            _server.Start();
        }

        /// <summary>
        /// Settings live only in memory and Save does nothing, so nothing is written to disk; Pools
        /// exposes PoolList, so pools the test adds are seen by the service.
        /// </summary>
        private class Settings : IPriraTorServerSettings
        {
            public IList<Instance> Instances { get; } = new List<Instance>();

            public List<Pool> PoolList { get; } = new List<Pool>();

            public IEnumerable<Pool> Pools => PoolList;

            public Task Save() => Task.CompletedTask;
        }

        [Fact]
        public async Task APoolUploadsThroughItsFirstReachableMemberAndFilesComeBackFromTheFirstFolderHoldingThem()
        {
            var settings = new Settings();
            // Nothing listens on this free port, and this member comes first in the pool, so the
            // upload has to pass over it.
            var away = new Instance { Id = Guid.NewGuid(), Name = "away", Endpoint = $"http://127.0.0.1:{SiteFixture.freePort()}/" };
            var off = new Instance { Id = Guid.NewGuid(), Name = "off", Endpoint = "http://127.0.0.1:1/", Disabled = true };
            var server = new Instance { Id = Guid.NewGuid(), Name = "server", Endpoint = _server.BaseUrl.AbsoluteUri };
            foreach (var instance in new[] { away, off, server })
                settings.Instances.Add(instance);
            var pool = new Pool { Id = Guid.NewGuid(), Name = "pool", Members = new[] { away.Id, off.Id, server.Id } };
            settings.PoolList.Add(pool);
            var service = new PriraTorServerService(settings);
            var files = new FileSystem();
            var outgoing = Directory.CreateDirectory(Path.Combine(_data, "out"));
            File.WriteAllText(Path.Combine(outgoing.FullName, "scan.pdf"), "%PDF letter");
            File.WriteAllText(Path.Combine(outgoing.FullName, "scan.xml"), "<item />");

            // The route is given as "letters" while the server's route is "Letters", and the files
            // still arrive in the Letters folder.
            await new PriraTorServerUploadFacade(service).Upload(pool.Id, new TargetRoute { Name = "letters" }, files.DirectoryInfo.FromDirectoryName(outgoing.FullName).GetFiles(), CancellationToken.None);
            Assert.Equal(new[] { "scan.pdf", "scan.xml" }, Directory.GetFiles(Path.Combine(_data, "server", "folders", "Letters")).Select(Path.GetFileName).OrderBy(n => n));

            // Completed holds nothing on this server, so scan.pdf is found in the AdditionalPath
            // folder, Letters; other.pdf exists nowhere, and Single shows it is left out without
            // an error.
            var fetched = await new PriraTorServerDownloadFacade(service, files).GetFiles(pool.Id, new PathConfiguration { CompletedPath = "Completed", AdditionalPath = "Letters" }, new[] { "scan.pdf", "other.pdf" }, CancellationToken.None);
            Assert.Equal("%PDF letter", File.ReadAllText(fetched.Files.Single().FullName));
            // Asking the server instance by its own id for a name it lacks gives an empty list,
            // not an exception.
            Assert.Empty((await new PriraTorServerDownloadFacade(service, files).GetFiles(server.Id, new PathConfiguration { CompletedPath = "Letters" }, new[] { "none.pdf" }, CancellationToken.None)).Files);

            // No member has the route; a disabled instance or an unknown id is no target.
            await Assert.ThrowsAsync<AggregateException>(() => new PriraTorServerUploadFacade(service).Upload(pool.Id, new TargetRoute { Name = "Invoices" }, new IFileInfo[0], CancellationToken.None));
            await Assert.ThrowsAsync<InvalidOperationException>(() => new PriraTorServerUploadFacade(service).Upload(off.Id, new TargetRoute { Name = "Letters" }, new IFileInfo[0], CancellationToken.None));
            await Assert.ThrowsAsync<InvalidOperationException>(() => new PriraTorServerUploadFacade(service).Upload(Guid.NewGuid(), new TargetRoute { Name = "Letters" }, new IFileInfo[0], CancellationToken.None));
        }

        public void Dispose()
        {
            _server.Dispose();
            try
            {
                // An IOException while deleting is swallowed so it cannot fail the test; other
                // exception types still propagate.
                Directory.Delete(_data, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
