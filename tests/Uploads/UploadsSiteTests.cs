/*
 * Exercises the administration APIs for upload, barcode, custom barcode, quick link and folder
 * monitoring pages through the running site, along with the monitoring browse and download API.
 * Most tests go through CreateAndUpdate, which posts a page, reads it back, applies a change, puts
 * it again and checks that the stored answer equals a fresh read. Send issues requests as the
 * administrator unless another signed-in client is passed, and Grant builds permission entries.
 * Page ids carry a per-instance random tag so pages from separate runs in the shared site don't
 * collide.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using PriraTor.Libraries.Testing.Shared;
using WelroMex.Tests.Harness;
using Xunit;

namespace WelroMex.Tests.Uploads
{
    /// <summary>
    /// The administration of upload, barcode, custom barcode, quick link and monitoring pages, and the
    /// monitoring API over a watched folder, through the running site. The pages' own screens (FUA, BCG,
    /// CBG, MTF) are licensed modules: without a licence they lead to the licence status screen (their jobs: UploadsRuleTests).
    /// </summary>
    [Collection("site")]
    public class UploadsSiteTests : IDisposable
    {
        private readonly SiteFixture _site;
        private readonly HttpClient _admin;
        /// <summary>
        /// Eight hex digits of a fresh GUID, added to page ids and names.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        public UploadsSiteTests(SiteFixture site)
        {
            _site = site;
            _admin = site.SignedIn(SiteFixture.Administrator);
        }

        public void Dispose() => _admin.Dispose();

        /// <summary>
        /// Sends as the administrator, or as the given client, and blocks for the answer. Only
        /// answers starting with { or [ are parsed as JSON; any other text, an empty answer
        /// included, comes back as a string token.
        /// </summary>
        private (HttpStatusCode Status, JToken Body) Send(HttpMethod method, string url, object body = null, HttpClient client = null)
        {
            var request = new HttpRequestMessage(method, url) { Content = body == null ? null : new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json") };
            using (var response = (client ?? _admin).SendAsync(request).GetAwaiter().GetResult())
            {
                var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return (response.StatusCode, text.StartsWith("{") || text.StartsWith("[") ? JToken.Parse(text) : text);
            }
        }

        /// <summary>
        /// Creates a page, reads it, updates it under its id and reads the update back; an unknown id is not found.
        /// </summary>
        private JToken CreateAndUpdate(string kind, JObject page, Action<JObject> change)
        {
            // The page must carry its id. change mutates the caller's own JObject before it is
            // sent again, so the caller's object holds the update afterwards.
            var id = (string)page["id"];
            var created = Send(HttpMethod.Post, $"api/administration/{kind}/page", page);
            Assert.Equal(HttpStatusCode.OK, created.Status);
            Assert.Equal(id, (string)Send(HttpMethod.Get, $"api/administration/{kind}/page/{id}").Body["id"]);
            change(page);
            var updated = Send(HttpMethod.Put, $"api/administration/{kind}/page/{id}", page);
            Assert.Equal(HttpStatusCode.OK, updated.Status);
            // The PUT's answer must equal a later GET's answer as JSON text, with property order
            // included.
            Assert.Equal(updated.Body.ToString(), Send(HttpMethod.Get, $"api/administration/{kind}/page/{id}").Body.ToString());
            return updated.Body;
        }

        /// <summary>
        /// A granting permission entry for a principal of the given type ("role" or "user" here),
        /// with the id also used as the display name.
        /// </summary>
        private static object Grant(string type, string id) => new { grant = true, principal = new { type, id, name = id } };

        [Fact, HappyPath]
        public void UploadPagesAreCreatedAndUpdatedByTheAdministrator()
        {
            var page = JObject.FromObject(new
            {
                id = "up-" + _tag, name = "Uploads", fields = new object[0], permissions = new { users = new[] { Grant("role", "clerks") } },
                settings = new { sessionsDirectory = "~/App_Data/up-sessions", completedDirectory = "~/App_Data/up-" + _tag, restrictFileTypes = true, restrictFileTypesRegex = "\\.pdf$", restrictFileCount = true, restrictFileCountAmount = 3 }
            });
            // The file count limit moves from 3 to 5, and the read-back shows 5.
            var stored = CreateAndUpdate("uploads", page, p => p["settings"]["restrictFileCountAmount"] = 5);
            Assert.Equal(5, (int)stored["settings"]["restrictFileCountAmount"]);
            Assert.Equal("clerks", (string)stored["permissions"]["users"][0]["principal"]["id"]);
            // An unknown page id answers 404, and a non-administrator gets 401 for an existing
            // page.
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "api/administration/uploads/page/unknown-" + _tag).Status);
            using (var alice = _site.SignedIn("alice"))
                Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "api/administration/uploads/page/up-" + _tag, client: alice).Status);
        }

        [Fact, HappyPath]
        public void BarcodePagesKeepTheirFieldsAndSettings()
        {
            var page = JObject.FromObject(new
            {
                id = "bcg-" + _tag, name = "Cover sheets", permissions = new { users = new[] { Grant("user", "alice") } },
                fields = new[] { new { type = "custom", id = "Client", name = "Client", mandatory = true, display = "text" }, new { type = "custom", id = "Matter", name = "Matter", mandatory = false, display = "text" } },
                settings = new { barcodeType = "QRCode", barcodeColumns = 2, barcodeDpi = 150, generatedByField = "userName", outputFormat = "PDF" }
            });
            var stored = CreateAndUpdate("barcodes", page, p => p["settings"]["barcodeColumns"] = 3);
            // The two custom fields keep their order.
            Assert.Equal(new[] { "Client", "Matter" }, stored["fields"].Select(f => (string)f["id"]));
            // The older name of the QR symbology is stored under its current one.
            Assert.Equal("QR", (string)stored["settings"]["barcodeType"]);
            Assert.Equal(3, (int)stored["settings"]["barcodeColumns"]);
            Assert.Equal("userName", (string)stored["settings"]["generatedByField"]);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "api/administration/barcodes/page/unknown-" + _tag).Status);
        }

        [Fact, HappyPath]
        public void CustomBarcodePagesListTheirSymbologies()
        {
            var page = JObject.FromObject(new { id = "cbg-" + _tag, name = "Codes", permissions = new { users = new object[0] }, settings = new { supportedBarcodeTypes = new[] { "QR", "Code128" } } });
            // Appends to the posted list, so the stored list must come back whole and in order:
            // QR, Code128, then DataMatrix.
            var stored = CreateAndUpdate("custombarcodes", page, p => ((JArray)p["settings"]["supportedBarcodeTypes"]).Add("DataMatrix"));
            Assert.Equal(new[] { "QR", "Code128", "DataMatrix" }, stored["settings"]["supportedBarcodeTypes"].Select(t => (string)t));
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "api/administration/custombarcodes/page/unknown-" + _tag).Status);
        }

        [Fact, HappyPath]
        public void QuickLinksAreShownInTheMenuOfTheUsersTheyAreGranted()
        {
            var page = JObject.FromObject(new { id = "ql-" + _tag, name = "Docs " + _tag, address = "http://127.0.0.1/docs", permissions = new { users = new[] { Grant("user", "alice") } } });
            // The updated address is what the stored page returns.
            Assert.Equal("http://127.0.0.1/help", (string)CreateAndUpdate("quickLinks", page, p => p["address"] = "http://127.0.0.1/help")["address"]);
            using (var alice = _site.SignedIn("alice"))
            using (var bob = _site.SignedIn("bob"))
            {
                // The home page menu lists the link for alice, who is granted it by user id, and
                // not for bob.
                Assert.Contains("Docs " + _tag, alice.GetStringAsync("").GetAwaiter().GetResult());
                Assert.DoesNotContain("Docs " + _tag, bob.GetStringAsync("").GetAwaiter().GetResult());
            }
        }

        [Fact, HappyPath]
        public void AMonitoredFolderIsBrowsedAndItsFilesDownloaded()
        {
            // Folder A holds two files and a subfolder with one more, and Folder B is empty. That
            // gives the counts 3 and 0 checked below, with the subfolder's file included in A's
            // count.
            var watch = Path.Combine(Path.GetDirectoryName(_site.SiteDirectory), "watch", _tag);
            Directory.CreateDirectory(Path.Combine(watch, "a", "sub"));
            Directory.CreateDirectory(Path.Combine(watch, "b"));
            File.WriteAllText(Path.Combine(watch, "a", "one.txt"), "one");
            File.WriteAllText(Path.Combine(watch, "a", "two.pdf"), "two");
            File.WriteAllText(Path.Combine(watch, "a", "sub", "three.txt"), "three");
            var id = "mtf-" + _tag;
            var page = JObject.FromObject(new
            {
                id, name = "Watch", autoRefreshInterval = 30, allowDownloadingFiles = true, permissions = new { users = new[] { Grant("role", "clerks") }, managers = new object[0] },
                observee = new[] { new { type = "directory", name = "Folder A", enabled = true, path = Path.Combine(watch, "a") }, new { type = "directory", name = "Folder B", enabled = true, path = Path.Combine(watch, "b") } }
            });
            // The stored answer carries the ids the site gave each observee, and the monitoring
            // URLs below use them.
            var stored = CreateAndUpdate("monitor", page, p => p["name"] = "Watched");
            // Only folders below the allowed paths may be watched.
            page["id"] = id + "-etc";
            page["observee"][0]["path"] = "/etc";
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, "api/administration/monitor/page", page).Status);

            using (var alice = _site.SignedIn("alice"))
            {
                var observees = (JArray)Send(HttpMethod.Get, $"api/monitoring/pages/{id}/observees", client: alice).Body;
                Assert.Equal(new[] { "Folder A:3", "Folder B:0" }, observees.Select(o => $"{o["name"]}:{o["count"]}"));
                var folderA = (string)stored["observee"][0]["id"];
                var top = Send(HttpMethod.Get, $"api/monitoring/pages/{id}/observees/{folderA}", client: alice).Body;
                // In this folder the subfolder comes before the two files.
                Assert.Equal(new[] { "directory:sub", "file:one.txt", "file:two.pdf" }, top["children"].Select(c => $"{c["subType"]}:{c["name"]}"));
                // A child's id passed as nodeId opens that subfolder. Its parents list starts with
                // the observee itself.
                var sub = Send(HttpMethod.Get, $"api/monitoring/pages/{id}/observees/{folderA}?nodeId={top["children"][0]["id"]}", client: alice).Body;
                Assert.Equal("Folder A", (string)sub["parents"][0]["name"]);
                // The subfolder's only child is three.txt, which is then downloaded by id.
                var file = (string)sub["children"][0]["id"];
                using (var download = alice.GetAsync($"api/monitoring/pages/{id}/observees/{folderA}/download?fileId={file}").GetAwaiter().GetResult())
                {
                    Assert.Equal("three.txt", download.Content.Headers.ContentDisposition.FileName);
                    Assert.Equal("three", download.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                }

                // A path leading out of the watched folder is refused; without a file id no download answers.
                var outside = HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes("../b"));
                Assert.Equal(HttpStatusCode.Forbidden, Send(HttpMethod.Get, $"api/monitoring/pages/{id}/observees/{folderA}?nodeId={outside}", client: alice).Status);
                Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, $"api/monitoring/pages/{id}/observees/{folderA}/download", client: alice).Status);

                // Once the page no longer allows downloads, its files are not handed out.
                page["id"] = id;
                page["observee"] = stored["observee"];
                page["allowDownloadingFiles"] = false;
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Put, $"api/administration/monitor/page/{id}", page).Status);
                Assert.False((bool)Send(HttpMethod.Get, $"api/monitoring/pages/{id}/observees/{folderA}", client: alice).Body["allowDownloadingFiles"]);
                // The same file id that downloaded before now answers 500.
                Assert.Equal(HttpStatusCode.InternalServerError, Send(HttpMethod.Get, $"api/monitoring/pages/{id}/observees/{folderA}/download?fileId={file}", client: alice).Status);
            }

            // bob gets 500 both for the page's observee list and for a single observee.
            using (var bob = _site.SignedIn("bob"))
            {
                Assert.Equal(HttpStatusCode.InternalServerError, Send(HttpMethod.Get, $"api/monitoring/pages/{id}/observees", client: bob).Status);
                Assert.Equal(HttpStatusCode.InternalServerError, Send(HttpMethod.Get, $"api/monitoring/pages/{id}/observees/{(string)stored["observee"][0]["id"]}", client: bob).Status);
            }
        }

        [Fact]
        public void TheLicensedPageScreensAreRefusedWithoutALicence()
        {
            // The answer's Location header is read directly, so the redirect is not followed. The
            // ?. turns a missing header into null, which then fails StartsWith.
            using (var alice = _site.SignedIn("alice"))
                foreach (var screen in new[] { "FUA/Index/up", "BCG/Fields/bcg", "CBG/Index/cbg", "MTF/Index/mtf" })
                    Assert.StartsWith("/License/Status?message=", alice.GetAsync(screen).GetAwaiter().GetResult().Headers.Location?.OriginalString);
        }
    }
}
