/*
 * Defines the site collection, whose single SiteFixture is shared by every test class marked
 * [Collection("site")]. The tests check that the started site created its internal databases and
 * recorded the initial migration in settings.xml. They also check how it answers anonymous and
 * signed-in callers.
 */
using System.IO;
using System.Net;
using PriraTor.Libraries.Testing.Shared;
using WelroMex.Tests.Harness;
using Xunit;

namespace WelroMex.Tests.Site
{
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }

    /// <summary>
    /// The site started the README's way, behind the Aspose licence step.
    /// </summary>
    [Collection("site")]
    public class StartTests
    {
        private readonly SiteFixture _site;

        public StartTests(SiteFixture site)
        {
            _site = site;
        }

        [Fact, HappyPath]
        public void StartCompletesWithItsDatabases()
        {
            Assert.Contains("Application Started", _site.Log());
            var internalData = Path.Combine(_site.SiteDirectory, "App_Data", "_internal");
            // Each path is relative to App_Data/_internal, and the assertion message names
            // whichever database is missing.
            foreach (var database in new[] { "indexing/events.db3", "indexing/read-320.db3", "indexing/throughput.db3", "Forms/events.db3", "Forms/read.db3", "capture/throughput.db3", "SMTP/messages.db3", "files/index.db3" })
                Assert.True(File.Exists(Path.Combine(internalData, database)), database + " is missing");
            Assert.Contains("<Migration>000000000000</Migration>", File.ReadAllText(Path.Combine(_site.SiteDirectory, "App_Data", "settings.xml")));
        }

        [Fact, HappyPath]
        public void HomeAnswersAndTheApiRefusesAnonymousCallers()
        {
            using (var home = _site.Client.GetAsync("").GetAwaiter().GetResult())
                Assert.Equal(HttpStatusCode.OK, home.StatusCode);
            // The same route answers 401 without sign-in and 200 through the administrator client
            // below.
            using (var api = _site.Client.GetAsync("administration/apps/pages").GetAwaiter().GetResult())
                Assert.Equal(HttpStatusCode.Unauthorized, api.StatusCode);
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var api = admin.GetAsync("administration/apps/pages").GetAwaiter().GetResult())
                Assert.Equal(HttpStatusCode.OK, api.StatusCode);
        }
    }
}
