/*
 * Drives the site's administration endpoints and screens over HTTP as the signed-in administrator,
 * then checks what they answer and what they store. Send builds a request, sends it synchronously,
 * and turns the reply into a JSON token; Get adds a check for 200. Every page a test makes carries
 * the instance's random tag in its id, so pages from different tests and earlier runs on the
 * shared site do not collide. The reporting test borrows the queue and upload helpers of
 * IndexingSiteTests and writes to the site's throughput database directly. The last test checks
 * that a non-administrator and an anonymous client are refused.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PriraTor.Libraries.Testing.Shared;
using WelroMex.Tests.Harness;
using Xunit;
using static WelroMex.Tests.Indexing.IndexingSiteTests;

namespace WelroMex.Tests.Administration
{
    /// <summary>
    /// The administration jobs through the running site, signed in as the built-in administrator.
    /// </summary>
    [Collection("site")]
    public class AdministrationSiteTests : IDisposable
    {
        private readonly SiteFixture _site;
        private readonly HttpClient _admin;
        /// <summary>
        /// Holds the first 8 of the 32 hex digits of a new Guid. xUnit builds a new instance for
        /// each test, so each test gets its own tag.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        public AdministrationSiteTests(SiteFixture site)
        {
            _site = site;
            // This client is owned by the instance and disposed in Dispose. Tests that need
            // another user open their own client and dispose it themselves.
            _admin = site.SignedIn(SiteFixture.Administrator);
        }

        public void Dispose() => _admin.Dispose();

        /// <summary>
        /// An explicit content wins over body, and body is serialised to UTF-8 JSON. Reply text is
        /// parsed only when it starts like an object or an array, or is exactly true, false or
        /// null. Anything else, such as an HTML screen, an empty reply or a bare number like 45,
        /// comes back as a string token.
        /// </summary>
        private (HttpStatusCode Status, JToken Body) Send(HttpMethod method, string url, object body = null, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, url) { Content = content ?? (body == null ? null : new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json")) };
            using (var response = _admin.SendAsync(request).GetAwaiter().GetResult())
            {
                var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return (response.StatusCode, text.StartsWith("{") || text.StartsWith("[") || text == "true" || text == "false" || text == "null" ? JToken.Parse(text) : text);
            }
        }

        /// <summary>
        /// Asserts 200 before handing back the body, so a test that reads through Get also fails on
        /// any other status.
        /// </summary>
        private JToken Get(string url)
        {
            var (status, body) = Send(HttpMethod.Get, url);
            Assert.Equal(HttpStatusCode.OK, status);
            return body;
        }

        /// <summary>
        /// With a null name the form has no file part at all and data is ignored. The tests use
        /// this to get the BadRequest answers.
        /// </summary>
        private static MultipartFormDataContent Upload(string name, byte[] data)
        {
            var form = new MultipartFormDataContent();
            if (name != null)
                form.Add(new ByteArrayContent(data), "file", name);
            return form;
        }

        /// <summary>
        /// Makes the page through the quick-links API. Its id and its name are both the given name
        /// plus the tag, so "first" with tag 3f2a9c1b gives "first-3f2a9c1b". The test fails unless
        /// the API answers 200.
        /// </summary>
        private string CreatePage(string name)
        {
            var id = name + "-" + _tag;
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/administration/quickLinks/page", new { id, name = id, address = "http://example.org/" + id }).Status);
            return id;
        }

        /// <summary>
        /// Returns null when no listed page has the id. It throws if more than one does.
        /// </summary>
        private JToken Page(string id) => Get("administration/apps/pages").SingleOrDefault(p => (string)p["id"] == id);

        [Fact, HappyPath]
        public void GeneralSettingsAndLogo()
        {
            var other = "carol-" + _tag;
            // The indexing settings endpoint answers with the saved settings, so the interval sent
            // comes straight back.
            Assert.Equal(45, (int)Send(HttpMethod.Post, "administration/settings/indexing", new { showRiaSearchBox = true, queueScannerInterval = 45 }).Body["queueScannerInterval"]);
            var saved = Send(HttpMethod.Post, "administration/settings/administrator", new { otherAdminUsers = other }).Body;
            // The administrator password is never sent back, neither in this answer nor in the
            // settings read below.
            Assert.Null((string)saved["adminPassword"]);
            var settings = Get("administration/settings");
            Assert.Equal(other, (string)settings["otherAdminUsers"]);
            Assert.True((bool)settings["showRiaSearchBox"]);
            Assert.Null((string)settings["adminPassword"]);
            // The administrator's password (none was sent) still signs in.
            _site.SignedIn(SiteFixture.Administrator).Dispose();

            // The same bytes are accepted under the name logo.png and refused under notes.txt. The
            // only thing that differs between the two uploads is the file name.
            var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            Assert.Equal(true, (bool)Send(HttpMethod.Post, "administration/settings/logo", content: Upload("logo.png", png)).Body);
            Assert.Equal(false, (bool)Send(HttpMethod.Post, "administration/settings/logo", content: Upload("notes.txt", png)).Body);
            // The pages show the uploaded logo.
            using (var response = _admin.GetAsync("Partial/GetLogo").GetAwaiter().GetResult())
                Assert.Equal(png, response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
            // A form without a file part is a bad request rather than a false answer.
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, "administration/settings/logo", content: Upload(null, null)).Status);
            // Deleting answers true while a logo exists and false once none is left.
            Assert.Equal(true, (bool)Send(HttpMethod.Delete, "administration/settings/logo").Body);
            Assert.Equal(false, (bool)Send(HttpMethod.Delete, "administration/settings/logo").Body);
        }

        [Fact, HappyPath]
        public void AppPagesAreDisabledClonedOrderedGroupedAndDeleted()
        {
            var ids = new[] { CreatePage("first"), CreatePage("second"), CreatePage("third") };
            // A page made through the quick-links API is listed with the qlaPage type.
            Assert.Equal("qlaPage", (string)Page(ids[0])["type"]);

            // Disabling with PUT and enabling with DELETE both answer with the page, whose enabled
            // flag shows the new state.
            Assert.False((bool)Send(HttpMethod.Put, $"administration/apps/pages/{ids[1]}/disabled").Body["enabled"]);
            Assert.False((bool)Page(ids[1])["enabled"]);
            Assert.True((bool)Send(HttpMethod.Delete, $"administration/apps/pages/{ids[1]}/disabled").Body["enabled"]);
            // An unknown id gives the JSON null literal, which Send parses to a null token rather
            // than failing.
            Assert.Equal(JTokenType.Null, Send(HttpMethod.Put, "administration/apps/pages/nosuch-" + _tag + "/disabled").Body.Type);

            // The clone takes the source's name plus " (cloned)" and a new id, and it starts
            // disabled.
            var clone = Send(HttpMethod.Post, $"administration/apps/pages/{ids[0]}/clone").Body;
            Assert.Equal(ids[0] + " (cloned)", (string)clone["name"]);
            Assert.False((bool)Page((string)clone["id"])["enabled"]);
            Assert.Equal(JTokenType.Null, Send(HttpMethod.Post, "administration/apps/pages/nosuch-" + _tag + "/clone").Body.Type);

            // The order sent is the whole list: the three pages move to its end, last first.
            var order = Get("administration/apps/pages").Select(p => (string)p["id"]).Except(ids).Concat(Enumerable.Reverse(ids)).ToArray();
            // For a list [x, first, second, third] the order sent is [x, third, second, first].
            // The pages read back must match it exactly.
            Send(HttpMethod.Put, "administration/apps/pages/order", order.Select(id => new { id }).ToArray());
            Assert.Equal(order, Get("administration/apps/pages").Select(p => (string)p["id"]).ToArray());
            // Pages left out of an order are kept after the ordered ones.
            Send(HttpMethod.Put, "administration/apps/pages/order", ids.Select(id => new { id }).ToArray());
            // Sending just [first, second, third] after that order gives [first, second, third,
            // x].
            Assert.Equal(ids.Concat(order.Except(ids)), Get("administration/apps/pages").Select(p => (string)p["id"]).ToArray());

            var groups = (JArray)Get("administration/apps/pageGroups")["groups"];
            // The new group is appended to the groups just read, so the post carries every
            // existing group as well as the new one.
            groups.Add(JObject.FromObject(new { groupName = "group-" + _tag, enableMoveItems = true, moveItemsName = "Move", pages = new[] { new { identifier = ids[0] }, new { identifier = ids[2] } } }));
            Send(HttpMethod.Post, "administration/apps/pageGroups", new { groups });
            var read = Get("administration/apps/pageGroups");
            var group = read["groups"].Single(g => (string)g["groupName"] == "group-" + _tag);
            // Each grouped page reads back with a name filled in from the page. That name equals
            // its id because CreatePage uses the id as the name. Joining identifier and name lets
            // both be compared at once.
            Assert.Equal(new[] { ids[0] + "|" + ids[0], ids[2] + "|" + ids[2] }, group["pages"].Select(p => (string)p["identifier"] + "|" + (string)p["name"]));
            // The second page is in no group, so it must be listed among the ungrouped pages.
            Assert.Contains(read["ungroupedPages"], p => (string)p["identifier"] == ids[1]);

            // The redirect is checked through its Location header rather than followed.
            using (var response = _admin.GetAsync("Admin/AppPage/" + ids[2]).GetAwaiter().GetResult())
                Assert.EndsWith("/Admin/QLAPage/" + ids[2], response.Headers.Location.ToString());
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "Admin/AppPage/nosuch-" + _tag).Status);

            Assert.True((bool)Send(HttpMethod.Delete, $"administration/apps/pages/{ids[0]}").Body);
            Assert.Null(Page(ids[0]));
            // Deleting a page also takes it out of the group made above.
            Assert.DoesNotContain(Get("administration/apps/pageGroups")["groups"].SelectMany(g => g["pages"]), p => (string)p["identifier"] == ids[0]);
        }

        [Fact, HappyPath]
        public void ModulesShowTheirLicenceState()
        {
            var modules = Get("administration/apps/modules");
            // QLA pages exist, yet QLA is not listed as a module while RIA is, together with the
            // screen it creates pages on.
            Assert.Contains(modules, m => (string)m["id"] == "RIA" && (string)m["createPageUrl"] == "RIAPage");
            Assert.DoesNotContain(modules, m => (string)m["id"] == "QLA");
            // Under the site's licence no listed module may have pages created.
            Assert.All(modules, m => Assert.False((bool)m["license"]["creatable"]));
        }

        [Fact, HappyPath]
        public void AnUnlicensedScreenLeadsToTheLicenceStatusWithTheModulesMessage()
        {
            string location;
            // The QLA screen of a fresh page redirects. The Location is then read by hand, so that
            // the licence status screen it names can be checked.
            using (var response = _admin.GetAsync("QLA/Index/" + CreatePage("unlicensed")).GetAwaiter().GetResult())
                location = response.Headers.Location.OriginalString;
            var (status, body) = Send(HttpMethod.Get, location);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("It appears you are not licensed to run the QLA module.", (string)body);
            // The error text from the licence endpoint must appear inside the license-status
            // paragraph of that screen.
            Assert.Contains($"<p class=\"license-status\">{Get("administration/license")["error"]}</p>", (string)body);
        }

        [Fact, HappyPath]
        public void PageIsExportedAndImported()
        {
            var id = CreatePage("exported");
            byte[] export;
            using (var response = _admin.GetAsync("Admin/ExportPage/" + id).GetAwaiter().GetResult())
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // The download names its file from the page id, for example
                // EWA-Export-exported-3f2a9c1b.ewx.
                Assert.Equal($"EWA-Export-{id}.ewx", response.Content.Headers.ContentDisposition.FileName);
                export = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            }

            // Imported while the page is there, it comes in as a disabled clone; once deleted, under its own id.
            Assert.Equal(HttpStatusCode.Redirect, Send(HttpMethod.Post, "Admin/ImportPage", content: Upload("page.ewx", export)).Status);
            Assert.Contains(Get("administration/apps/pages"), p => (string)p["name"] == id + " (cloned)" && !(bool)p["enabled"]);
            Send(HttpMethod.Delete, "administration/apps/pages/" + id);
            Assert.Equal(HttpStatusCode.Redirect, Send(HttpMethod.Post, "Admin/ImportPage", content: Upload("page.ewx", export)).Status);
            // After the delete the import brings the page back under its own id, disabled.
            Assert.False((bool)Page(id)["enabled"]);

            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, "Admin/ImportPage", content: Upload(null, null)).Status);
            // Exporting an unknown page fails with 500 instead of 404.
            Assert.Equal(HttpStatusCode.InternalServerError, Send(HttpMethod.Get, "Admin/ExportPage/nosuch-" + _tag).Status);
        }

        [Fact]
        public void LicenceUploadIsCheckedAndRefused()
        {
            // No licence of this site is made: one upload is no licence at all, the other a licence whose signature is wrong.
            var licence = Guid.NewGuid();
            // Apart from its signature, the forged licence names this machine as host and has an
            // expiry far ahead. A fresh Guid as licence id makes the checks below independent of
            // earlier runs.
            var forged = $"<LicenseModel><Company>Forged</Company><HostName>{Environment.MachineName}</HostName><ExpiryDate>2099-01-01T00:00:00</ExpiryDate><LicenseID>{licence}</LicenseID>"
                + "<LicensedModules><Module><Name>RIA</Name><Enabled>true</Enabled><Instances>100</Instances></Module><Module><Name>DFA</Name><Enabled>true</Enabled><Instances>5</Instances></Module></LicensedModules>"
                + "<LicenseType>Production</LicenseType><Signature>AAAA</Signature></LicenseModel>";

            // XML that is no licence fails with 500. The fresh id must then still be absent from
            // the licence state.
            Assert.Equal(HttpStatusCode.InternalServerError, Send(HttpMethod.Post, "administration/license", content: Upload("license.xml", Encoding.UTF8.GetBytes("<notes>no licence</notes>"))).Status);
            Assert.DoesNotContain(licence.ToString(), Get("administration/license").ToString());

            // The forged licence is accepted and stored, and only the status read afterwards shows
            // that it is not valid.
            Assert.Equal(true, (bool)Send(HttpMethod.Post, "administration/license", content: Upload("license.xml", Encoding.UTF8.GetBytes(forged))).Body);
            var read = Get("administration/license");
            Assert.Equal(licence.ToString(), (string)read["license"]["id"]);
            Assert.True((bool)read["status"]["found"]);
            Assert.False((bool)read["status"]["valid"]);
            Assert.Equal("This instance of PriraTor WebApps does not have a valid license", (string)read["error"]);
            // While the licence is not valid, every module is reported disabled.
            Assert.All(Get("administration/apps/modules"), m => Assert.False((bool)m["license"]["enabled"]));
            // A licence that is not valid grants no quota.
            Assert.Empty(Get("api/administration/quota/indexing"));
            Assert.Empty(Get("api/administration/quota/forms"));
        }

        [Fact, HappyPath]
        public void LogsAreListedAndDownloaded()
        {
            var logs = Get("administration/logs/local");
            // First throws if no log name starts with "global-". The download goes by the entry's
            // filePath, not by its name.
            var name = (string)logs.First(l => ((string)l["name"]).StartsWith("global-"))["filePath"];
            using (var response = _admin.GetAsync("Admin/DownloadLog?logName=" + name).GetAwaiter().GetResult())
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("Application Started", response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }

            // A log name that does not exist answers 404.
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "Admin/DownloadLog?logName=nosuch.log").Status);
        }

        [Fact, HappyPath]
        public async Task ReportAndQuotaAnswer()
        {
            var export = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "report-" + _tag);
            // The page exports to a temporary folder named with the tag, which is removed once the
            // events have been checked.
            var page = await createPage(_admin, export);
            var queue = await createQueue(_admin, page["queues"][0], "Report");
            var first = await uploadTo(_admin, $"{{\"queueId\":\"{queue["id"]}\"}}", "report-1.txt", "one");
            var second = await uploadTo(_admin, $"{{\"queueId\":\"{queue["id"]}\"}}", "report-2.txt", "two");
            // Waits until both uploads are active before one of them is submitted.
            await until(() => items(_admin, queue), l => l.Count(i => (string)i["status"] == "active") == 2);
            await process(_admin, queue, second, "submit");

            // Lists the queue's report events as "itemId event" pairs, newest first. The range,
            // when given, is appended to the query unchanged.
            string events(string range = "") => string.Join(", ", Get($"administration/reporting/report?filter={queue["id"]}{range}")["items"].Select(i => $"{i["itemId"]} {i["eventValue"]}"));
            // Expects the second item's completion, then its creation, then the first item's
            // creation.
            await until(() => Task.FromResult(events()), e => e == $"{second["id"]} ItemCompleted, {second["id"]} ItemCreated, {first["id"]} ItemCreated");
            // A range long before the test ran holds none of these events.
            Assert.Equal("", events("&fromDate=2020-01-01&toDate=2020-02-01"));
            System.IO.Directory.Delete(export, true);
            Assert.IsType<JArray>(Get("api/administration/quota/indexing?expired=true&take=5"));
            Assert.IsType<JArray>(Get("api/administration/quota/forms?skip=1"));

            // Pools that end before "since" are left out before the page is cut.
            var pools = new[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
            // Opens the site's throughput database file directly and binds @a and @b to the two
            // new pool ids.
            void run(string sql)
            {
                using (var database = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={System.IO.Path.Combine(_site.SiteDirectory, "App_Data", "_internal", "Forms", "throughput.db3")}"))
                {
                    database.Open();
                    var command = database.CreateCommand();
                    command.CommandText = sql;
                    command.Parameters.AddWithValue("@a", pools[0]);
                    command.Parameters.AddWithValue("@b", pools[1]);
                    command.ExecuteNonQuery();
                }
            }
            // Each pool uses its id as its licence too. The first pool expires before the since
            // value used below and the second after it.
            run("INSERT INTO Pools (Id, License, Expiry, Quota, Used) VALUES (@a, @a, '2098-01-15', 10, 0), (@b, @b, '2098-06-15', 10, 0)");
            try
            {
                // With take=1 a single pool comes back, and it is the later one. So the earlier
                // pool is filtered out before the one row is taken.
                Assert.Equal(new DateTime(2098, 6, 15), (DateTime)Assert.Single(Get("api/administration/quota/forms?since=2098-03-01&take=1"))["expiry"]);
            }
            finally
            {
                // Removes both pools even when the assertion fails.
                run("DELETE FROM Pools WHERE Id IN (@a, @b)");
            }
        }

        [Fact, HappyPath]
        public void ScreensShowWithTheLayout()
        {
            foreach (var screen in new[] { "", "Home/About", "spa", "Admin", "Admin/General", "Admin/AppPages", "Admin/AppPageGroups", "Admin/ImportPage", "Admin/License",
                "Admin/Logs", "admin/logging", "Admin/Quota", "Admin/Reporting", "Admin/Smtp", "Admin/Notifications", "Admin/Authentication", "Admin/LocalUsers", "Admin/Integrations" })
            using (var response = _admin.GetAsync(screen).GetAwaiter().GetResult())
            {
                // The failure message names the screen and its status. The nav element shows that
                // the page was drawn with the layout.
                Assert.True(response.StatusCode == HttpStatusCode.OK, screen + ": " + response.StatusCode);
                Assert.Contains("<nav>", response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }

            // The administrator's home page links to the administration screens.
            Assert.Contains("href=\"/Admin\"", _admin.GetStringAsync("").GetAwaiter().GetResult());
            using (var alice = _site.SignedIn("alice"))
            using (var response = alice.GetAsync("Admin/General").GetAwaiter().GetResult())
                Assert.Contains("Account/Login", response.Headers.Location.ToString());

            // The groups screen saves the groups it is sent.
            var id = CreatePage("grouped");
            var groups = (JArray)Get("administration/apps/pageGroups")["groups"];
            // Pascal-case property names are used here while the API reads back camel case. The
            // groups are sent as JSON in the GroupsConfiguration form field.
            groups.Add(JObject.FromObject(new { GroupName = "screen-" + _tag, Pages = new[] { new { Identifier = id } } }));
            var form = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("GroupsConfiguration", groups.ToString()) });
            // Saving from the screen answers with a redirect rather than JSON.
            Assert.Equal(HttpStatusCode.Redirect, Send(HttpMethod.Post, "Admin/AppPageGroups", content: form).Status);
            Assert.Contains(Get("administration/apps/pageGroups")["groups"], g => (string)g["groupName"] == "screen-" + _tag && (string)g["pages"][0]["identifier"] == id);
        }

        [Theory]
        [InlineData("administration/settings")]
        [InlineData("administration/apps/pages")]
        [InlineData("administration/license")]
        [InlineData("administration/logs/local")]
        [InlineData("administration/reporting/report")]
        [InlineData("api/administration/quota/indexing")]
        public void OthersThanTheAdministratorAreRefused(string url)
        {
            // A signed-in user other than the administrator is refused with 401.
            using (var alice = _site.SignedIn("alice"))
            using (var response = alice.GetAsync(url).GetAwaiter().GetResult())
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            // The fixture's own client, with no sign-in, is refused the same way.
            using (var response = _site.Client.GetAsync(url).GetAwaiter().GetResult())
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }
    }
}
