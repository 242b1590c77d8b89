using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PriraTor.Libraries.Testing.Shared;
using Stubs.IntegrationServices;
using Stubs.PriraTorServer;
using WelroMex.Tests.Harness;
using Xunit;
using static WelroMex.Tests.Indexing.IndexingSiteTests;

namespace WelroMex.Tests.Integrations
{
    /// <summary>
    /// Integrations through the site: the connectors configuration pointing the site at an integration service
    /// stand-in (user clerk/secret), whose library "L-{id}" holds two invoices in Inbox/2024 and a letter in
    /// Letters; instances, templates and field lookups on a forms page; and a PriraTor server stand-in with the
    /// routes Invoices and Letters.
    /// </summary>
    [Collection("site")]
    public class IntegrationsSiteTests : IDisposable
    {
        /// <summary>
        /// The site is shared by every test in the "site" collection, so records made here sit
        /// beside those of other tests; that is why names and the library carry _id.
        /// </summary>
        private readonly SiteFixture _site;
        /// <summary>
        /// Eight hex characters of a fresh GUID. It is used as the suffix on names, in the API key
        /// "key-" + _id and in the library "L-" + _id.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string _data = Path.Combine(Path.GetTempPath(), "integrations-" + Guid.NewGuid().ToString("N"));
        private readonly IntegrationServicesStandIn _eis;
        private readonly PriraTorServerStandIn _server;
        private readonly HttpClient _admin;

        public IntegrationsSiteTests(SiteFixture site)
        {
            _site = site;
            _eis = new IntegrationServicesStandIn(SiteFixture.freePort(), Path.Combine(_data, "eis"), "key-" + _id);
            _eis.Users["clerk"] = "secret";
            _eis.Start();
            _server = new PriraTorServerStandIn(SiteFixture.freePort(), Path.Combine(_data, "server"));
            _server.AddRoute("Invoices", "Completed");
            _server.AddRoute("Letters", "Letters");
            _server.Start();
            // The administrator's client, which send uses by default. Its session also carries the
            // OAuth sign-in and any credentials put for an instance.
            _admin = site.SignedIn(SiteFixture.Administrator);
            // Registers this instance's service with the site before any test runs. Integration
            // types, templates and new instances are all read through this configuration.
            send(HttpMethod.Post, "administration/integrations/settings", new { endpoint = _eis.BaseUrl.AbsoluteUri, serviceApiKey = "key-" + _id });
        }

        /// <summary>
        /// The library name shared by instance() and store, so fields on the site see the documents
        /// a test stored. For example, an id of 1a2b3c4d gives "L-1a2b3c4d".
        /// </summary>
        private string Library => "L-" + _id;

        [Fact, HappyPath]
        public void ConnectorSettingsAndInstancesAreKeptBySite()
        {
            var configuration = send(HttpMethod.Get, "administration/integrations/settings").body;
            Assert.Equal(new[] { "records", "records-oauth" }, configuration["service"]["integrationTypes"].Select(t => (string)t["id"]));
            var template = send(HttpMethod.Post, "administration/integrations/settings/instance/records/template").body;
            Assert.Equal(new[] { "Library", "Username", "Password" }, template["connectionSettings"].Select(s => (string)s["id"]));

            var main = createInstance("Main");
            var archive = createInstance("Archive");
            // Passing archive as the id turns the instance body into an update, so the PUT renames
            // "Archive" to "Old" rather than adding a third instance.
            Assert.Equal(HttpStatusCode.OK, send(HttpMethod.Put, "administration/integrations/settings/instance", instance("Old", "secret", archive)).status);
            // instanceNames sorts the names, so the expected order is alphabetical and not the
            // order of creation.
            Assert.Equal(new[] { "Main " + _id, "Old " + _id }, instanceNames());
            Assert.True((bool)send(HttpMethod.Delete, $"administration/integrations/settings/instance/{archive}").body);
            Assert.Equal(new[] { "Main " + _id }, instanceNames());
            // The public listing must give the same id that the settings endpoint returned when
            // "Main" was created.
            Assert.Equal(main, (string)send(HttpMethod.Get, "api/administration/integrations/instances").body.Single(i => (string)i["name"] == "Main " + _id)["id"]);

            // A wrong key leaves the service out of the configuration; an unknown type or instance fails.
            Assert.Equal(JTokenType.Null, send(HttpMethod.Post, "administration/integrations/settings", new { endpoint = _eis.BaseUrl.AbsoluteUri, serviceApiKey = "wrong" }).body["service"].Type);
            // Restores the right key. Without this, the rest of this test and any later test on
            // the shared site would see no service configured.
            send(HttpMethod.Post, "administration/integrations/settings", new { endpoint = _eis.BaseUrl.AbsoluteUri, serviceApiKey = "key-" + _id });
            Assert.Equal(HttpStatusCode.InternalServerError, send(HttpMethod.Post, "administration/integrations/settings/instance", new { id = "no-such-type", name = "x", connectionSettings = new object[0] }).status);
            Assert.Equal(HttpStatusCode.InternalServerError, send(HttpMethod.Delete, $"administration/integrations/settings/instance/{archive}").status);
        }

        [Fact, HappyPath]
        public void AnInstanceIsReadBackById()
        {
            // The instance is named "Single " + _id, which the read-back below expects in full.
            var main = createInstance("Single");
            var read = send(HttpMethod.Get, $"api/administration/integrations/instances/{main}").body;
            Assert.Equal(new[] { main, "Single " + _id, "records" }, new[] { (string)read["id"], (string)read["name"], (string)read["type"]["id"] });
            Assert.Equal(HttpStatusCode.NotFound, send(HttpMethod.Get, "api/administration/integrations/instances/unknown").status);
        }

        [Fact, HappyPath]
        public async Task AnItemIsDoneWhenTheIntegrationStoresItsUploadAndStaysWhenItFails()
        {
            var main = createInstance("Uploads");
            // createPage comes from the indexing tests through the static using. Its queues hold
            // the items processed below.
            var created = await createPage(_admin, null);
            var page = JObject.Parse(await _admin.GetStringAsync($"api/administration/indexing/page/{created["id"]}"));
            // Builds an upload action on this instance with the Title field set to the given text.
            // An empty title is what makes the integration refuse the exception action.
            JObject upload(string title) => JObject.FromObject(new { type = "upload", integration = new { instanceId = main, actionId = "document", builtIn = new[] { new { id = "Title", value = title } }, upload = new object[0], custom = new object[0], naming = new { } } });
            page["actions"]["approve"]["configuration"] = upload("Invoice 7");
            // The exception action gets an empty Title, so its processor fails with "Field Title
            // is mandatory" as asserted at the end.
            page["actions"]["exception"] = JObject.FromObject(new { enabled = true, buttonName = "Exception", configuration = upload("") });
            // Saves the edited page. The actions must be stored before the queue is created and
            // items are processed.
            await read(await _admin.PutAsync($"api/administration/indexing/page/{created["id"]}", json(page)));
            var queue = await createQueue(_admin, created["queues"][0], "Uploads");
            var good = await uploadTo(_admin, $"{{\"queueId\":\"{queue["id"]}\"}}", "good.txt", "good");
            var bad = await uploadTo(_admin, $"{{\"queueId\":\"{queue["id"]}\"}}", "bad.txt", "bad");
            // Waits until both uploads are active items before processing starts, so process finds
            // them in the queue.
            await until(() => items(_admin, queue), l => l.Count(i => (string)i["status"] == "active") == 2);

            // Posts a JSON array holding one processor id and reads processor.status from the
            // entry keyed by that id.
            async Task<string> status(JToken processor) => (string)JObject.Parse(await (await _admin.PostAsync("api/indexing/processors/status", json($"[\"{processor}\"]"))).Content.ReadAsStringAsync()).SelectToken($"['{processor}'].processor.status");
            var stored = await process(_admin, queue, good, "submit");
            var refused = await process(_admin, queue, bad, "exception");
            await until(() => status(stored), s => s == "completed");
            await until(() => status(refused), s => s == "failed");
            // The item whose upload was stored leaves the queue, while the failed one stays.
            // Waiting for exactly one item and checking that it is "bad" proves both.
            Assert.Equal((string)bad["id"], (string)(await until(() => items(_admin, queue), l => l.Count == 1)).Single()["id"]);
            // The failure must reach the site log with the processor id and the exception text.
            Assert.Contains($"processor \"{refused}\" failed\nSystem.InvalidOperationException: Field Title is mandatory", _site.Log());
        }

        [Fact, HappyPath]
        public void InstancesOfferTheirTemplatesActionsAndUploadSettings()
        {
            var main = createInstance("Templates");
            // The upload template lists the built-in fields the integration offers for this
            // instance.
            var upload = send(HttpMethod.Get, $"api/administration/integrations/instances/{main}/upload/template").body;
            Assert.Equal(new[] { "Title", "Reference" }, upload["builtIn"].Select(f => (string)f["id"]));
            Assert.Equal("Property", (string)send(HttpMethod.Get, $"api/administration/integrations/instances/{main}/lookup/template").body["template"][0]["id"]);
            Assert.Equal(HttpStatusCode.OK, send(HttpMethod.Get, $"api/administration/integrations/instances/{main}/browse/template?actionId=folders").status);
            // Pairs each action family with the id of its first action, for example browse gives
            // folders and upload gives document.
            Assert.Equal(new[] { "folders", "records", "values", "document" }, new[] { "browse", "search", "lookup", "upload" }
                .Select(f => (string)send(HttpMethod.Get, $"api/administration/integrations/instances/{main}/{f}/actions").body[0]["id"]));

            Assert.Equal("Record store", (string)send(HttpMethod.Get, "api/administration/uploadIntegrations").body.Single(i => (string)i["id"] == main)["type"]);
            var settings = send(HttpMethod.Get, $"api/administration/uploadIntegrations/{main}/template").body;
            // Title is marked required, which is the same rule that made the exception upload fail
            // in the queue test.
            Assert.True((bool)settings["builtIn"].Single(f => (string)f["id"] == "Title")["required"]);
            // The Folder upload setting defaults to "Inbox", the same root folder that store uses
            // for invoices.
            Assert.Equal("Inbox", (string)settings["upload"].Single(f => (string)f["id"] == "Folder")["value"]);

            // An unknown id gets 404 on the upload-integrations route but 500 on the instances
            // route below; both answers are asserted as they stand.
            Assert.Equal(HttpStatusCode.NotFound, send(HttpMethod.Get, "api/administration/uploadIntegrations/unknown/template").status);
            Assert.Equal(HttpStatusCode.InternalServerError, send(HttpMethod.Get, "api/administration/integrations/instances/unknown/upload/template").status);
            // A signed-in user who is not an administrator gets 401 from the administration
            // listing.
            using (var alice = _site.SignedIn("alice"))
                Assert.Equal(HttpStatusCode.Unauthorized, send(HttpMethod.Get, "api/administration/uploadIntegrations", client: alice).status);
        }

        [Fact, HappyPath]
        public void FieldsOfAFormsPageBrowseSearchAndLookUpTheIntegration()
        {
            // The three documents are stored in two folders, so browse, search and lookup each see
            // a different slice of them.
            store("Inbox/2024", "Invoice-17", "R-17");
            store("Inbox/2024", "Invoice-18", "R-18");
            store("Letters", "Letter-5", "L-5");
            var page = formsPage(createInstance("Fields"));
            var fields = $"api/pages/{page}/fields";

            // Field ids come back in the order they were declared in formsPage.
            Assert.Equal(new[] { "doc", "ref", "client" }, send(HttpMethod.Get, fields + "/metadata").body.Select(f => (string)f["id"]));
            Assert.Equal(new[] { "document", "folder" }, send(HttpMethod.Post, fields + "/doc/integration/search/types", new { fields = new { } }).body["types"].Select(t => (string)t["id"]));
            var root = send(HttpMethod.Post, fields + "/doc/integration/browse", new { fields = new { } }).body;
            Assert.Equal(new[] { "Inbox", "Letters" }, root["children"].Select(c => (string)c["name"]));
            // Takes the id of the first child, "Inbox", to browse one level down.
            var inbox = (string)root["children"][0]["id"];
            Assert.Equal("2024", (string)send(HttpMethod.Post, fields + "/doc/integration/browse", new { nodeId = inbox, fields = new { } }).body["children"].Single()["name"]);

            // StartsWith "Invoice" keeps both invoices and drops Letter-5, even though they sit in
            // different folders.
            var found = send(HttpMethod.Post, fields + "/doc/integration/search", new { type = "document", mode = "And", constraints = new[] { new { fieldId = "Title", @operator = "StartsWith", value = "Invoice" } }, fields = new { } }).body;
            Assert.Equal(new[] { "Invoice-17", "Invoice-18" }, found["data"].Select(d => (string)d["name"]));
            // The lookup collects the Reference values of every document in the library, across
            // folders, giving the keys L-5, R-17 and R-18.
            Assert.Equal(new[] { "L-5", "R-17", "R-18" }, send(HttpMethod.Post, fields + "/ref/integration/lookup", new { fields = new { } }).body["values"].Select(v => (string)v["key"]));
            // The query in formsPage filters by name itself and takes no parameter, so this
            // searchValue does not narrow the rows. C1 and C2 match the query's LIKE filter, and
            // C3 is dropped by it.
            var rows = send(HttpMethod.Post, fields + "/client/lookup/search", new { searchValue = "Acme" }).body;
            Assert.Equal(new[] { "code", "name" }, rows["columns"].Select(c => (string)c));
            Assert.Equal(new[] { "C1", "C2" }, rows["rows"].Select(r => (string)r["values"][0]));
        }

        [Fact]
        public void FieldLookupMistakesAndRefusalsAnswerErrors()
        {
            // The instance is created with the wrong password, so every call the fields make to
            // the integration is refused.
            var page = formsPage(createInstance("Refused", "wrong"));
            var fields = $"api/pages/{page}/fields";
            // The integration refuses the instance's user: the field answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, send(HttpMethod.Post, fields + "/doc/integration/search", new { type = "document", mode = "And", constraints = new object[0], fields = new { } }).status);
            Assert.Equal(HttpStatusCode.Unauthorized, send(HttpMethod.Post, fields + "/doc/integration/browse", new { fields = new { } }).status);
            Assert.Equal(HttpStatusCode.NotFound, send(HttpMethod.Get, $"api/pages/unknown-{_id}/fields/metadata").status);
            // "doc" is an integration find field, not a database lookup, so its lookup search
            // answers 500.
            Assert.Equal(HttpStatusCode.InternalServerError, send(HttpMethod.Post, fields + "/doc/lookup/search", new { searchValue = "x" }).status);

            // A working instance, so the 500 below comes from the unknown node and not from a
            // refused user.
            var good = formsPage(createInstance("Unknown node"));
            Assert.Equal(HttpStatusCode.InternalServerError, send(HttpMethod.Post, $"api/pages/{good}/fields/doc/integration/browse", new { nodeId = "unknown", fields = new { } }).status);
        }

        [Fact, HappyPath]
        public void AuthorisationParamsLeadToAnOAuthSignInThatTheSessionsSearchesUse()
        {
            store("Letters", "Letter-5", "L-5");
            // The same absolute URL is given as the RedirectUri setting and is expected back as
            // redirectUrl.
            var callback = new Uri(_site.BaseAddress, "api/integrations/oAuthCallback").AbsoluteUri;
            // A records-oauth instance carries client settings instead of a user and password, so
            // it can only search after an OAuth sign-in.
            var oauth = (string)send(HttpMethod.Post, "administration/integrations/settings/instance", new
            {
                id = "records-oauth",
                name = "OAuth " + _id,
                connectionSettings = new[] { new { id = "Library", value = Library }, new { id = "ClientId", value = "site-" + _id }, new { id = "ClientSecret", value = "s-" + _id }, new { id = "RedirectUri", value = callback }, new { id = "Scope", value = "records" } }
            }).body["id"];
            var search = $"api/pages/{formsPage(oauth)}/fields/doc/integration/search";
            var letters = new { type = "document", mode = "And", constraints = new object[0], fields = new { } };
            // Before any sign-in the session holds no token, so the search is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, send(HttpMethod.Post, search, letters).status);

            var parameters = send(HttpMethod.Get, $"api/integrations/{oauth}/authorisationParams").body;
            Assert.Equal(new[] { "oAuth", callback }, new[] { (string)parameters["type"], (string)parameters["redirectUrl"] });
            // The stand-in consents at once and sends the browser back to the site with a code.
            using (var provider = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            using (var consent = provider.GetAsync((string)parameters["authorisationUrl"]).Result)
            using (var signedIn = _admin.GetAsync(consent.Headers.Location).Result)
                Assert.Contains("Signed in.", signedIn.Content.ReadAsStringAsync().Result);
            // Only Letter-5 is in this test's library, so it is the only result once the session
            // is signed in.
            Assert.Equal(new[] { "Letter-5" }, send(HttpMethod.Post, search, letters).body["data"].Select(d => (string)d["name"]));
            // An unknown instance id gets a message in the body rather than an error status.
            Assert.Equal("Integration not configured", (string)send(HttpMethod.Get, $"api/integrations/{Guid.NewGuid()}/authorisationParams").body["message"]);
        }

        [Fact, HappyPath]
        public void CredentialsPutForAnInstanceServeTheSessionsSearchLookupAndBrowse()
        {
            store("Inbox/2024", "Invoice-17", "R-17");
            // Starts refused, so the credentials put below are the only thing that makes the later
            // searches work.
            var main = createInstance("Credentials", "wrong");
            var fields = $"api/pages/{formsPage(main)}/fields";
            var invoices = new { type = "document", mode = "And", constraints = new object[0], fields = new { } };
            Assert.Equal(HttpStatusCode.Unauthorized, send(HttpMethod.Post, fields + "/doc/integration/search", invoices).status);

            // Puts the right user and password for this instance into the administrator's session.
            Assert.Equal(HttpStatusCode.OK, send(HttpMethod.Put, $"api/integrations/{main}/credentials", new { username = "clerk", password = "secret" }).status);
            Assert.Equal(new[] { "Invoice-17" }, send(HttpMethod.Post, fields + "/doc/integration/search", invoices).body["data"].Select(d => (string)d["name"]));
            Assert.Equal(new[] { "R-17" }, send(HttpMethod.Post, fields + "/ref/integration/lookup", new { fields = new { } }).body["values"].Select(v => (string)v["key"]));
            // Only Inbox/2024 holds a document in this library, so the root shows a single folder.
            Assert.Equal("Inbox", (string)send(HttpMethod.Post, fields + "/doc/integration/browse", new { fields = new { } }).body["children"].Single()["name"]);
            // The credentials belong to the session: the same user signed in anew has none.
            using (var again = _site.SignedIn(SiteFixture.Administrator))
                Assert.Equal(HttpStatusCode.Unauthorized, send(HttpMethod.Post, fields + "/doc/integration/search", invoices, again).status);

            // With no body, send posts an empty string, which the site rejects as an invalid
            // model.
            Assert.Equal("Model is invalid", (string)send(HttpMethod.Put, $"api/integrations/{main}/credentials").body["message"]);
            Assert.Equal(HttpStatusCode.InternalServerError, send(HttpMethod.Put, "api/integrations/unknown/credentials", new { username = "clerk", password = "secret" }).status);
        }

        [Fact]
        public void OAuthCallbackNeedsAStateOfOurs()
        {
            var main = createInstance("Sign-in");
            // The state is base64 of JSON naming a session and an instance. Because the session id
            // is not one the site issued, the callback answers 400.
            var state = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { SessionId = "unknown", IntegrationId = main })));
            // Base64 can contain "+", "/" and "=", so the state is escaped before it goes into the
            // query string.
            using (var callback = _admin.GetAsync($"api/integrations/oAuthCallback?code=abc&state={Uri.EscapeDataString(state)}").Result)
            {
                Assert.Equal(HttpStatusCode.BadRequest, callback.StatusCode);
                Assert.Contains("does not belong to a session", callback.Content.ReadAsStringAsync().Result);
            }

            // A provider error in the query is reported back together with its code.
            using (var denied = _admin.GetAsync("api/integrations/oAuthCallback?error=access_denied").Result)
                Assert.Contains("The sign-in was refused: access_denied", denied.Content.ReadAsStringAsync().Result);
        }

        [Fact, HappyPath]
        public void PriraTorServerInstancesAreTestedKeptAndAskedForRoutes()
        {
            const string prirator = "api/administration/prirator";
            // A free port that nothing is started on, so the connection test against it fails.
            var away = $"http://127.0.0.1:{SiteFixture.freePort()}/";
            Assert.True((bool)send(HttpMethod.Post, prirator + "/test", new { address = _server.BaseUrl.AbsoluteUri }).body["isSuccess"]);
            Assert.False((bool)send(HttpMethod.Post, prirator + "/test", new { address = away }).body["isSuccess"]);
            // An empty address gets a reason instead of an attempted connection.
            Assert.Equal("Target address is not valid", (string)send(HttpMethod.Post, prirator + "/test", new { address = "" }).body["reason"]);

            var server = (string)send(HttpMethod.Post, prirator + "/instances/create", new { name = "Capture " + _id, endpoint = _server.BaseUrl.AbsoluteUri }).body["id"];
            var other = (string)send(HttpMethod.Post, prirator + "/instances/create", new { name = "Away " + _id, endpoint = away, disabled = true }).body["id"];
            // The update renames the instance while keeping it disabled, and the reply shows the
            // stored disabled flag.
            Assert.True((bool)send(HttpMethod.Put, $"{prirator}/instances/{other}", new { name = "Gone " + _id, endpoint = away, disabled = true }).body["disabled"]);
            // Filtering by the id suffix hides instances that other tests have left on the shared
            // site.
            Assert.Equal(new[] { "Capture " + _id, "Gone " + _id }, send(HttpMethod.Get, prirator + "/instances").body.Select(i => (string)i["name"]).Where(n => n.EndsWith(_id)));
            Assert.Equal(new[] { "Invoices", "Letters" }, send(HttpMethod.Get, $"{prirator}/instances/{server}/routes").body.Select(r => (string)r["name"]));

            Assert.Equal(HttpStatusCode.OK, send(HttpMethod.Delete, $"{prirator}/instances/{other}").status);
            // A deleted instance reads back as a JSON null with status still asserted nowhere, so
            // only the body is checked.
            Assert.Equal(JTokenType.Null, send(HttpMethod.Get, $"{prirator}/instances/{other}").body.Type);
            Assert.Equal(_server.BaseUrl.AbsoluteUri, (string)send(HttpMethod.Get, $"{prirator}/instances/{server}").body["endpoint"]);
        }

        [Fact, HappyPath]
        public void PriraTorServerPoolsKeepTheirEnabledStateAndOfferTheirMembersRoutes()
        {
            const string pools = "api/administration/prirator/pools";
            var server = (string)send(HttpMethod.Post, "api/administration/prirator/instances/create", new { name = "Pooled " + _id, endpoint = _server.BaseUrl.AbsoluteUri }).body["id"];
            // The request sends enabled, but the reply reports disabled, so true here must read
            // back as disabled false.
            var on = send(HttpMethod.Post, pools, new { name = "On " + _id, members = new[] { server }, enabled = true }).body;
            var off = send(HttpMethod.Post, pools, new { name = "Off " + _id, members = new[] { server }, enabled = false }).body;
            Assert.Equal(new[] { false, true }, new[] { (bool)on["disabled"], (bool)off["disabled"] });
            var listed = send(HttpMethod.Get, pools).body;
            // The pool listing returns the pools and the instances that can be members together in
            // one reply.
            Assert.True((bool)listed["pools"].Single(p => (string)p["id"] == (string)off["id"])["disabled"]);
            Assert.Contains(server, listed["instances"].Select(i => (string)i["id"]));

            // A disabled pool offers no routes until it is enabled again.
            Assert.Equal(HttpStatusCode.NotFound, send(HttpMethod.Get, $"{pools}/{off["id"]}/routes").status);
            // Enables the pool with a PUT that has an empty body.
            send(HttpMethod.Put, $"{pools}/{off["id"]}/enabled");
            Assert.False((bool)send(HttpMethod.Get, $"{pools}/{off["id"]}").body["disabled"]);
            // useCached=false asks for fresh routes from the member. This reply holds the list
            // under "route", not at the top level.
            Assert.Equal(new[] { "Invoices", "Letters" }, send(HttpMethod.Get, $"{pools}/{off["id"]}/routes?useCached=false").body["route"].Select(r => (string)r["name"]));

            // One update both renames the pool and disables it through enabled false.
            Assert.Equal("Renamed " + _id, (string)send(HttpMethod.Put, $"{pools}/{on["id"]}", new { name = "Renamed " + _id, members = new[] { server }, enabled = false }).body["name"]);
            Assert.True((bool)send(HttpMethod.Get, $"{pools}/{on["id"]}").body["disabled"]);
            Assert.Equal(HttpStatusCode.OK, send(HttpMethod.Delete, $"{pools}/{on["id"]}").status);
            // Deleting a pool that is already gone answers 404, unlike instances of the
            // integration settings, which answer 500.
            Assert.Equal(HttpStatusCode.NotFound, send(HttpMethod.Delete, $"{pools}/{on["id"]}").status);
            Assert.Equal(HttpStatusCode.NotFound, send(HttpMethod.Get, $"{pools}/{Guid.NewGuid()}").status);
        }

        private object instance(string name, string password, string id = "records") => new
        {
            id,
            name = name + " " + _id,
            connectionSettings = new[] { new { id = "Library", value = Library }, new { id = "Username", value = "clerk" }, new { id = "Password", value = password } }
        };

        private string createInstance(string name, string password = "secret") =>
            (string)send(HttpMethod.Post, "administration/integrations/settings/instance", instance(name, password)).body["id"];

        /// <summary>
        /// Lists the instance names, keeps only this instance's, and sorts them so the comparisons
        /// do not depend on listing order.
        /// </summary>
        private string[] instanceNames() =>
            send(HttpMethod.Get, "api/administration/integrations/instances").body.Select(i => (string)i["name"]).Where(n => n.EndsWith(_id)).OrderBy(n => n).ToArray();

        /// <summary>
        /// A forms page with a find field and a lookup field on the instance, and a database lookup field on
        /// a SQLite table of three clients; returns its id.
        /// </summary>
        private string formsPage(string instanceId)
        {
            // The database file lives in the per-instance temp folder. The existence check means
            // that a second forms page in the same test reuses it instead of inserting the rows
            // twice.
            var database = Path.Combine(_data, "clients.db");
            if (!File.Exists(database))
                using (var connection = new SqliteConnection("Data Source=" + database))
                {
                    connection.Open();
                    var command = connection.CreateCommand();
                    // Three clients: two whose names start with the word the query filters on and
                    // one that does not, so the query is seen to filter.
                    command.CommandText = "CREATE TABLE clients (code TEXT, name TEXT); INSERT INTO clients VALUES ('C1', 'Acme Ltd'), ('C2', 'Acme Holdings'), ('C3', 'Blue Pty');";
                    command.ExecuteNonQuery();
                }

            var id = "integrations-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var fields = new object[]
            {
                new
                {
                    // Search and browse both use this instance. Results show Reference as the key
                    // and Title as the name.
                    type = "integration-find", id = "doc", name = "Document", integrationId = instanceId, defaultView = "search",
                    search = new { enabled = true, actionId = "records", settings = new object[0] },
                    browse = new { enabled = true, actionId = "folders", settings = new object[0] },
                    value = new { type = "simple", simple = new { keyProperty = "Reference", nameProperty = "Title" } }
                },
                new { type = "integration-lookup", id = "ref", name = "Reference", integration = new { instanceId, actionId = "values", settings = new[] { new { id = "Property", value = "Reference" } } }, display = new { type = "dropdown" } },
                // Placeholders take parameters only for ODBC and SQL Server, so this query has none.
                new { type = "lookup", id = "client", name = "Client", provider = "Mono.Data.Sqlite", connectionString = "Data Source=" + database, query = "SELECT code, name FROM clients WHERE name LIKE 'Acme%' ORDER BY code" }
            };
            // The page requires sign-in and names no users or managers; it is used below only by
            // the administrator.
            Assert.Equal(HttpStatusCode.OK, send(HttpMethod.Post, "api/administration/forms/page", new { id, name = id, fields, sharing = new { links = new object[0] }, permissions = new { requiresAuthentication = true, users = new object[0], managers = new object[0] } }).status);
            return id;
        }

        /// <summary>
        /// Stores a document in the stand-in's library the way an outside client would: an upload with its
        /// file, begun and waited for.
        /// </summary>
        private void store(string folder, string title, string reference) => store(_eis, "key-" + _id, Library, folder, title, reference);

        internal static void store(IntegrationServicesStandIn eis, string key, string library, string folder, string title, string reference)
        {
            using (var client = new HttpClient { BaseAddress = eis.BaseUrl })
            {
                client.DefaultRequestHeaders.Add("X-Api-Key", key);
                var upload = new
                {
                    integrationId = "records",
                    connectionSettings = new[] { new { id = "Library", value = library }, new { id = "Username", value = "clerk" }, new { id = "Password", value = "secret" } },
                    uploadSettings = new[] { new { id = "Folder", value = folder } },
                    builtinFields = new[] { new { id = "Title", fieldName = "Title", value = title }, new { id = "Reference", fieldName = "Reference", value = reference } },
                    files = new[] { new { fileName = title + ".pdf" } }
                };
                // Creates the upload with its settings and fields, then reads the new upload's id
                // from the reply.
                var id = (string)JObject.Parse(client.PostAsync("api/uploads", new StringContent(JsonConvert.SerializeObject(upload), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result)["id"];
                // The file name must match the entry in files. The bytes are a short fixed
                // payload.
                client.PutAsync($"api/uploads/{id}/files/{title}.pdf", new ByteArrayContent(new byte[] { 37, 80, 68, 70 })).Result.EnsureSuccessStatusCode();
                // The upload is processed only once it has been begun, after its file is in place.
                client.PostAsync($"api/uploads/{id}/begin", new StringContent("")).Result.EnsureSuccessStatusCode();
                // Polls at most 50 times with 100 ms pauses, about five seconds in all. If the
                // upload is still not Completed, it returns without throwing, and the later
                // assertions are what fail.
                for (var i = 0; i < 50 && (string)JArray.Parse(client.GetStringAsync("api/uploads").Result).Single(u => (string)u["id"] == id)["statusCode"] != "Completed"; i++)
                    Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Blocks on each call and returns the status whatever it is, so the tests can assert error
        /// codes as well as bodies.
        /// </summary>
        private (HttpStatusCode status, JToken body) send(HttpMethod method, string url, object json = null, HttpClient client = null)
        {
            var request = new HttpRequestMessage(method, url);
            if (method != HttpMethod.Get)
                request.Content = new StringContent(json == null ? "" : JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");
            // A given client is used in place of the administrator, for example another user or a
            // fresh session.
            using (var response = (client ?? _admin).SendAsync(request).Result)
            {
                var body = response.Content.ReadAsStringAsync().Result;
                JToken parsed;
                try
                {
                    // An empty body gives null, so callers can read the status alone.
                    parsed = body.Length == 0 ? null : JToken.Parse(body);
                }
                catch (JsonReaderException)
                {
                    // A body that is not JSON, such as plain text, is returned as a string token.
                    parsed = body;
                }

                return (response.StatusCode, parsed);
            }
        }

        public void Dispose()
        {
            _admin.Dispose();
            _eis.Dispose();
            _server.Dispose();
            // An IOException, for example from a file that is still open, leaves the temp folder
            // in place instead of failing the test.
            try
            {
                Directory.Delete(_data, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
