/*
 * Exercises browser scanning and the web scanning page's submit and cancel against a
 * ScanMateScanner listening on a free port. Each test instance picks a random eight-character id,
 * starts its own scanner, signs alice in, and imports two pages whose names carry the id. The
 * tests create a session on the scanner instance, feed it sheets, start a scan and poll until the
 * pages arrive. They then submit, cancel or delete the session. Dispose closes alice's client and
 * the scanner.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharp.Pdf.IO;
using PriraTor.Libraries.Testing.Shared;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using Stubs.ScanMate;
using WelroMex.New_Core.Types.Configuration;
using WelroMex.Tests.Harness;
using Xunit;

namespace WelroMex.Tests.Capture
{
    /// <summary>
    /// Scanning from the browser (api/scanners) and the web scanning page's submit and cancel, on a ScanMate
    /// stand-in fed with two sheets: 200x300 pixels at 50 dpi and 300x150 pixels at 75 dpi.
    /// </summary>
    [Collection("site")]
    public class ScanningTests : IDisposable
    {
        private readonly SiteFixture _site;
        /// <summary>
        /// Eight hex characters keep page names, scanner ids and folders unique per test instance
        /// on the shared site.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Start returns the scanner itself, so the field holds a running scanner before the
        /// constructor body runs.
        /// </summary>
        private readonly ScanMateScanner _scanner = new ScanMateScanner(SiteFixture.freePort()).Start();
        private readonly HttpClient _alice;

        public ScanningTests(SiteFixture site)
        {
            _site = site;
            _alice = site.SignedIn("alice");
            // The pages are imported in the constructor, so every test starts with its own pages
            // and scanner instances.
            importPages();
        }

        private string Scanner => "desk-" + _id;

        [Fact, HappyPath]
        public async Task AScanSessionCollectsTheFedPagesWithThumbnails()
        {
            // The settings answer lists the scanner's options by id, and DPI must be among them.
            Assert.Contains("DPI", (await json(_alice.GetAsync($"api/scanners/{Scanner}/settings")))["options"].Select(o => (string)o["id"]));
            // An empty JSON body asks for a plain session; its id is read from session.id.
            var session = (string)(await json(post($"api/scanners/{Scanner}/sessions/create", "{}")))["session"]["id"];
            // Creating the session logs in as the instance's username and pushes its settings, so
            // "200" reaches the scanner as 200 and "true" as 1.
            Assert.Equal("desk", _scanner.LastUser);
            Assert.Equal(200, (int)_scanner.Configuration["DPI"]);
            Assert.Equal(1, (int)_scanner.Configuration["SkipBlankPages"]);

            // One feed holds two sheets, so the first scan ends at two pages.
            var pages = await scan(session, 2);
            // The 200x300 sheet's thumbnail keeps its aspect ratio at 128 pixels high: 128 × 200 /
            // 300 = 85.3, which gives 85 wide.
            using (var thumbnail = await _alice.GetAsync($"api/scanners/sessions/{session}/pages/{pages[0]}/thumbnail"))
            using (var image = Image.FromStream(await thumbnail.Content.ReadAsStreamAsync()))
                Assert.Equal(new Size(85, 128), image.Size);

            // A second scan adds the feeder's sheets again, and the status follows the scanner back to Idle.
            pages = await scan(session, 4);
            // Deleting one of the four pages leaves three.
            Assert.Equal(HttpStatusCode.OK, (await _alice.DeleteAsync($"api/scanners/sessions/{session}/pages/{pages[0]}")).StatusCode);
            Assert.Equal(3, (await json(_alice.GetAsync($"api/scanners/sessions/{session}")))["pages"].Count());
            // Stop answers OK on an idle session; deleting the session then makes it unknown.
            Assert.Equal(HttpStatusCode.OK, (await post($"api/scanners/sessions/{session}/scanActions/stop", null)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _alice.DeleteAsync($"api/scanners/sessions/{session}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _alice.GetAsync($"api/scanners/sessions/{session}")).StatusCode);
        }

        [Fact]
        public async Task ScannerAndSessionMistakesAnswerTheirOwnCodes()
        {
            // An unknown scanner, an unknown page, and the instance whose address has no listener
            // all answer 404.
            Assert.Equal(HttpStatusCode.NotFound, (await _alice.GetAsync($"api/scanners/unknown-{_id}/settings")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _alice.GetAsync($"api/pages/unknown-{_id}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await post($"api/scanners/unknown-{_id}/sessions/create", "{}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await post($"api/scanners/away-{_id}/sessions/create", "{}")).StatusCode);
            // The scanActions calls are POSTs and the others GETs, and each of them on an unknown
            // session answers 404.
            foreach (var call in new[] { "", "/scanActions/start", "/scanActions/stop", "/pages/1/thumbnail" })
                Assert.Equal(HttpStatusCode.NotFound, (await (call.StartsWith("/scan") ? post($"api/scanners/sessions/unknown{call}", null) : _alice.GetAsync($"api/scanners/sessions/unknown{call}"))).StatusCode);

            // The first session holds the scanner, so a second plain create conflicts with 409 and
            // reports that no override was tried.
            await post($"api/scanners/{Scanner}/sessions/create", "{}");
            var inUse = await json(post($"api/scanners/{Scanner}/sessions/create", "{}"), HttpStatusCode.Conflict);
            Assert.Equal("ScannerInUse", (string)inUse["Type"]);
            Assert.False((bool)inUse["TriedOverride"]);
            // With forceConnection the new session takes the scanner from the one holding it.
            var session = (string)(await json(post($"api/scanners/{Scanner}/sessions/create", "{\"forceConnection\":true}")))["session"]["id"];
            Assert.Equal(HttpStatusCode.NotFound, (await _alice.GetAsync($"api/scanners/sessions/{session}/pages/unknown/thumbnail")).StatusCode);
            // Releasing the session frees the scanner for the standby check below.
            await _alice.DeleteAsync($"api/scanners/sessions/{session}");

            // In standby the scanner makes create answer 408 with Waking set.
            _scanner.Standby = true;
            Assert.True((bool)(await json(post($"api/scanners/{Scanner}/sessions/create", "{}"), HttpStatusCode.RequestTimeout))["Waking"]);
        }

        [Fact, HappyPath]
        public async Task SubmittingAScanDeliversItsPagesAsOnePdfToTheTargetPage()
        {
            var session = (string)(await json(post($"api/scanners/{Scanner}/sessions/create", "{}")))["session"]["id"];
            await scan(session, 2);
            // The scanning page is open to the group "clerks"; bob is refused with 403 where alice
            // may submit.
            using (var bob = _site.SignedIn("bob"))
                Assert.Equal(HttpStatusCode.Forbidden, (await bob.PostAsync($"api/pages/wsa/scan-{_id}/submit", body(new { sessionId = session }))).StatusCode);

            // The submit answer links to the generated PDF, named after the session.
            var submitted = await json(_alice.PostAsync($"api/pages/wsa/scan-{_id}/submit", body(new { sessionId = session })));
            Assert.Contains($"filename={session}.pdf", (string)submitted["generatedFileUrl"]);
            // The PDF lands in the target RIA page's pending folder under alice's e-mail address.
            var pdf = Path.Combine(_site.SiteDirectory, "App_Data", "scans-" + _id, "alice@example.org", session + ".pdf");
            // At 72 points per inch: 200/50 = 4 in = 288 pt, 300/50 = 6 in = 432 pt, 300/75 = 4 in
            // = 288 pt, 150/75 = 2 in = 144 pt.
            using (var document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
            {
                // Each page is the size of its sheet at the sheet's resolution: 200x300 px at 50 dpi, 300x150 px at 75 dpi.
                Assert.Equal(new[] { 288.0, 432.0, 288.0, 144.0 }, document.Pages.Cast<PdfSharp.Pdf.PdfPage>().SelectMany(p => new[] { Math.Round(p.Width.Point), Math.Round(p.Height.Point) }));
            }

            // Submitting ends the session, and an unknown target page answers 404.
            Assert.Equal(HttpStatusCode.NotFound, (await _alice.GetAsync($"api/scanners/sessions/{session}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _alice.PostAsync($"api/pages/wsa/unknown-{_id}/submit", body(new { sessionId = session }))).StatusCode);
        }

        [Fact, HappyPath]
        public async Task CancellingAScanReleasesItsSessionAndDeliversNothing()
        {
            var session = (string)(await json(post($"api/scanners/{Scanner}/sessions/create", "{}")))["session"]["id"];
            await scan(session, 2);
            // The RIA page "scans-" is not a web scanning page, so cancelling through it answers
            // 404.
            Assert.Equal(HttpStatusCode.NotFound, (await _alice.PostAsync($"api/pages/wsa/scans-{_id}/cancel", body(new { sessionId = session }))).StatusCode);
            // The administrator may use every page.
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync($"api/pages/wsa/scan-{_id}/cancel", body(new { sessionId = session }))).StatusCode);

            // Cancelling removes the session and its temp folder, and since nothing was delivered
            // the target page's folder is never created.
            Assert.Equal(HttpStatusCode.NotFound, (await _alice.GetAsync($"api/scanners/sessions/{session}")).StatusCode);
            Assert.False(Directory.Exists(Path.Combine(_site.SiteDirectory, "App_Data", "scan-temp", session)));
            Assert.False(Directory.Exists(Path.Combine(_site.SiteDirectory, "App_Data", "scans-" + _id)));
            // The scanner is free again.
            Assert.Equal(HttpStatusCode.OK, (await post($"api/scanners/{Scanner}/sessions/create", "{}")).StatusCode);
        }

        /// <summary>
        /// Starts a scan of the feeder and waits until the session holds this many pages and is idle again.
        /// </summary>
        private async Task<string[]> scan(string session, int pages)
        {
            // Each call feeds both sheets again, so the expected count is cumulative: 2 after the
            // first scan, 4 after the second.
            _scanner.Feed(sheet(200, 300, 50), sheet(300, 150, 75));
            Assert.Equal(HttpStatusCode.OK, (await post($"api/scanners/sessions/{session}/scanActions/start", null)).StatusCode);
            // The loop polls at most 40 times, 250 ms apart, about ten seconds in all; it requires
            // Idle as well as the page count, since the count can be reached while the scanner is
            // still busy.
            for (var i = 0; i < 40; i++)
            {
                var status = await json(_alice.GetAsync($"api/scanners/sessions/{session}"));
                if (status["pages"].Count() == pages && (string)status["status"] == "Idle")
                    return status["pages"].Select(p => (string)p["id"]).ToArray();
                await Task.Delay(250);
            }

            throw new TimeoutException($"The session did not reach {pages} pages");
        }

        /// <summary>
        /// An RIA page that receives the scans and a web scanning page, open to the group "clerks", with the
        /// stand-in scanner and one at a port where nothing answers, imported and enabled by the administrator.
        /// </summary>
        private void importPages()
        {
            // The bundle holds an RIA page that receives the scans and a scanning page whose first
            // instance points at this test's scanner with username "desk" and settings as strings,
            // and whose second points at a fresh free port where nothing listens.
            var bundle = new ExportBundle();
            // PendingDirectory is where submitted PDFs are written.
            bundle.Pages.Add(new RIAPage { UrlName = "scans-" + _id, PageName = "Scans " + _id, PendingDirectory = $"~/App_Data/scans-{_id}", Permissions = new PermissionModel() });
            bundle.Pages.Add(new WSAPage
            {
                UrlName = "scan-" + _id, PageName = "Scan " + _id, TempPath = "~/App_Data/scan-temp", TargetPageId = "scans-" + _id,
                Permissions = new PermissionModel { AllowedGroups = { new AllowedGroups { GroupName = "clerks", Permission = PermissionLevel.Regular } } },
                Instances = new[]
                {
                    new WebScannerInstance { Id = Scanner, TypeId = "scanmate", Address = _scanner.Address, Username = "desk", Settings = new[] { new WebScannerInstanceSetting { Key = "DPI", Value = "200" }, new WebScannerInstanceSetting { Key = "SkipBlankPages", Value = "true" } } },
                    new WebScannerInstance { Id = "away-" + _id, TypeId = "scanmate", Address = $"http://127.0.0.1:{SiteFixture.freePort()}/" }
                }
            });
            // TypeNameHandling.All writes each page's type into the JSON, so the import can
            // rebuild an RIAPage and a WSAPage from one Pages list.
            var file = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(bundle, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All })));
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                // The import answers with a redirect; .Result blocks because the constructor
                // cannot await.
                Assert.Equal(HttpStatusCode.Redirect, admin.PostAsync("Admin/ImportPage", new MultipartFormDataContent { { file, "file", "pages.ewx" } }).Result.StatusCode);
                // Deleting a page's disabled flag enables it; both pages need this before use.
                foreach (var page in new[] { "scans-", "scan-" })
                    Assert.Equal(HttpStatusCode.OK, admin.DeleteAsync($"administration/apps/pages/{page}{_id}/disabled").Result.StatusCode);
            }
        }

        /// <summary>
        /// A PNG sheet that carries its resolution (a pHYs chunk after the header, which Mono's encoder leaves out).
        /// </summary>
        private static byte[] sheet(int width, int height, int dpi)
        {
            // The bitmap is blank; only its size and the resolution added below matter.
            byte[] png;
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }

            // Pixels per metre is dpi / 0.0254, so 50 dpi gives 1968.5, rounded to 1969, and 75
            // dpi gives 2953; the bytes are reversed from BitConverter's little-endian order on
            // little-endian hosts into PNG's big-endian order.
            var perMetre = Enumerable.Reverse(BitConverter.GetBytes((uint)Math.Round(dpi / 0.0254))).ToArray();
            // The chunk is its type followed by nine data bytes: X and Y pixels per unit, then
            // unit 1, which means metre.
            var chunk = System.Text.Encoding.ASCII.GetBytes("pHYs").Concat(perMetre).Concat(perMetre).Concat(new byte[] { 1 }).ToArray();
            // A PNG CRC-32 covers the chunk type and data but not the length; it starts at all
            // ones and is inverted before writing.
            uint crc = 0xFFFFFFFF;
            foreach (var b in chunk)
            {
                crc ^= b;
                // (uint)-(int)(crc & 1) is all ones when the low bit is set and zero otherwise, so
                // the reflected polynomial is XORed only for a set bit.
                for (var k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }

            // The length is 9, the data size 4 + 4 + 1, written big-endian like the CRC.
            var length = Enumerable.Reverse(BitConverter.GetBytes(9));
            // The first 33 bytes are the 8-byte signature plus the IHDR chunk (4 + 4 + 13 + 4), so
            // pHYs goes right after the header and before the image data, as PNG requires.
            return png.Take(33).Concat(length).Concat(chunk).Concat(Enumerable.Reverse(BitConverter.GetBytes(~crc))).Concat(png.Skip(33)).ToArray();
        }

        /// <summary>
        /// A null content is sent as an empty JSON body, as the scanAction calls use.
        /// </summary>
        private Task<HttpResponseMessage> post(string path, string content) =>
            _alice.PostAsync(path, new StringContent(content ?? "", System.Text.Encoding.UTF8, "application/json"));

        private static StringContent body(object content) =>
            new StringContent(JsonConvert.SerializeObject(content), System.Text.Encoding.UTF8, "application/json");

        /// <summary>
        /// Any status other than the expected one fails with the code and body in the message; the
        /// response is disposed once its body is parsed.
        /// </summary>
        private static async Task<JObject> json(Task<HttpResponseMessage> call, HttpStatusCode expected = HttpStatusCode.OK)
        {
            using (var response = await call)
            {
                var content = await response.Content.ReadAsStringAsync();
                Assert.True(response.StatusCode == expected, $"{(int)response.StatusCode}: {content}");
                return JObject.Parse(content);
            }
        }

        public void Dispose()
        {
            _alice.Dispose();
            _scanner.Dispose();
        }
    }
}
