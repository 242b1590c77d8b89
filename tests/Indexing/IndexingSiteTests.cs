/*
 * Runs the site's indexing API end to end through HTTP clients signed in by the shared
 * SiteFixture, with one fact per feature. Static helpers build the JSON and multipart bodies, send
 * them and parse the replies into JTokens. read asserts that a call succeeded, and until polls a
 * getter, because a change only reaches the read model after its request has returned. Most facts
 * start from createPage, reach an item through createQueue or an upload, then drive it through
 * process, claims, routing or merging. They then check listings, history events and exported
 * files. Pages and file names carry fresh GUIDs, so facts that share one site do not see each
 * other's data.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PriraTor.Libraries.Testing.Shared;
using WelroMex.Tests.Harness;
using Xunit;

namespace WelroMex.Tests.Indexing
{
    /// <summary>
    /// The indexing jobs through the site: pages and queues set up by the administrator
    /// (api/administration/indexing, api/indexing/queues), files uploaded with metadata, and the items
    /// worked in their queues (claims, processing, routing, merging, search, history). The read model
    /// follows the event store a moment later, so reads that follow a change wait for it.
    /// </summary>
    [Collection("site")]
    public class IndexingSiteTests
    {
        /// <summary>
        /// The single fixture instance of the "site" collection. xUnit runs the tests of one
        /// collection one after another, so these facts never overlap with other classes in that
        /// collection.
        /// </summary>
        private readonly SiteFixture _site;

        /// <summary>
        /// xUnit passes in the collection's fixture. Each fact signs in its own clients from it.
        /// </summary>
        public IndexingSiteTests(SiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// A string argument is sent exactly as written, which lets callers pass hand-built JSON
        /// such as "{}" or "null". Any other object is serialized through JToken.FromObject. A JSON
        /// string literal therefore has to be quoted by the caller, as in json("\"name\"").
        /// </summary>
        internal static StringContent json(object value) =>
            new StringContent(value is string s ? s : JToken.FromObject(value).ToString(), Encoding.UTF8, "application/json");

        /// <summary>
        /// Used for every call that must succeed.
        /// </summary>
        internal static async Task<JToken> read(HttpResponseMessage response)
        {
            // The body is read before the assertion so that a failure message shows both the
            // status code and what the server said.
            var body = await response.Content.ReadAsStringAsync();
            // A failed status stops the test here.
            Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {body}");
            // An empty success body yields null rather than a parse exception.
            return body.Length == 0 ? null : JToken.Parse(body);
        }

        /// <summary>
        /// Polls get until done holds or the retries run out, then returns the last value read. If
        /// the first read already satisfies done, there is no delay at all.
        /// </summary>
        internal static async Task<T> until<T>(Func<Task<T>> get, Func<T, bool> done)
        {
            var value = await get();
            // At most 100 retries 300 ms apart, so the wait gives up after about 30 seconds plus
            // the time the requests take.
            for (var i = 0; i < 100 && !done(value); i++)
            {
                await Task.Delay(300);
                value = await get();
            }

            // done is checked again so a timeout fails with the last value in the message, instead
            // of returning a value that does not match.
            Assert.True(done(value), $"Gave up waiting; last: {value}");
            return value;
        }

        /// <summary>
        /// A page with two shared queue types ("Inbox", the default, and "Review"), whose approve
        /// button exports an item's file and metadata into <paramref name="export"/>, and any
        /// pre-processing stages given.
        /// </summary>
        internal static async Task<JToken> createPage(HttpClient admin, string export, string stages = "[]")
        {
            // The id is "p" plus 32 hex digits (Guid format N), so it has no spaces and each call
            // makes a new page. The queue types are listed Inbox first, and the facts index
            // page["queues"][0] as Inbox and [1] as Review. export passes through
            // JsonConvert.ToString so a path becomes an escaped, quoted JSON string, and a null
            // export still yields a string. The route action's userSelectablePage target is what
            // lets the routing fact pick a page.
            var page = $"{{\"id\":\"p{Guid.NewGuid():N}\",\"name\":\"Invoices\",\"queues\":[{{\"type\":\"shared\",\"name\":\"Inbox\",\"default\":true}},{{\"type\":\"shared\",\"name\":\"Review\"}}]," +
                       $"\"preProcessing\":{{\"stages\":{stages}}},\"actions\":{{\"approve\":{{\"enabled\":true,\"buttonName\":\"Approve\",\"configuration\":{{\"type\":\"directory\",\"directory\":{Newtonsoft.Json.JsonConvert.ToString(export ?? "")},\"includeMetadata\":true}}}}," +
                       "\"route\":{\"enabled\":true,\"buttonName\":\"Route\",\"targets\":{\"userSelectablePage\":true}}}}";
            // Returns the stored page, whose queue entries carry the type ids that createQueue and
            // the upload targets need.
            return await read(await admin.PostAsync("api/administration/indexing/page", json(page)));
        }

        /// <summary>
        /// type is one entry of page["queues"]. Its id is cast to Guid so the anonymous object
        /// serializes it as a GUID string.
        /// </summary>
        internal static async Task<JToken> createQueue(HttpClient client, JToken type, string name) =>
            await read(await client.PostAsync("api/indexing/queues", json(new { typeId = (Guid)type["id"], name })));

        /// <summary>
        /// Returns the raw response instead of calling read, so the facts can inspect refusals. The
        /// server takes the JSON part named "metadata" and the file part named "file".
        /// </summary>
        internal static Task<HttpResponseMessage> upload(HttpClient client, string metadata, string name, byte[] data, string mime = "text/plain")
        {
            var content = new MultipartFormDataContent();
            content.Add(new StringContent(metadata, Encoding.UTF8, "application/json"), "metadata", "metadata.json");
            var file = new ByteArrayContent(data);
            // Defaults to text/plain. The PDF and PNG facts pass their own type.
            file.Headers.ContentType = new MediaTypeHeaderValue(mime);
            content.Add(file, "file", name);
            return client.PostAsync("api/indexing/upload", content);
        }

        /// <summary>
        /// target is a JSON object fragment such as {"pageId":"..."} and is inserted unchanged.
        /// name and supplier are spliced in raw, so they must not need JSON escaping. With a
        /// supplier, the metadata gets one single-value field with id "supplier". The facts later
        /// read that field back as file.metadata[0].value. The reply, read through read, is the new
        /// item.
        /// </summary>
        internal static async Task<JToken> uploadTo(HttpClient client, string target, string name, string text, string supplier = null) =>
            await read(await upload(client,
                $"{{\"filename\":\"{name}\",\"target\":{target}" + (supplier == null ? "}" : $",\"metadata\":[{{\"type\":\"single\",\"id\":\"supplier\",\"name\":\"Supplier\",\"value\":\"{supplier}\"}}]}}"),
                name, Encoding.UTF8.GetBytes(text)));

        /// <summary>
        /// query is appended as it stands, so it must include its leading "?" when given. Only the
        /// reply's "items" array is returned.
        /// </summary>
        internal static Task<JArray> items(HttpClient client, JToken queue, string query = "") =>
            client.GetStringAsync($"api/indexing/queues/{queue["id"]}/items{query}").ContinueWith(t => (JArray)JObject.Parse(t.Result)["items"]);

        /// <summary>
        /// Returns the event type names in the order the server lists them. The facts compare whole
        /// sequences and use Last() as the latest event.
        /// </summary>
        internal static async Task<string[]> history(HttpClient client, JToken item) =>
            JObject.Parse(await client.GetStringAsync($"api/indexing/items/{item["id"]}/history"))["events"].Select(e => (string)e["type"]).ToArray();

        /// <summary>
        /// Sends one item through the bulk endpoint. extra is a fragment that starts with a comma
        /// and is spliced into the action object, for example metadata for save and submit, or a
        /// frontend selection for route. The reply is keyed by item id. For submit the value is a
        /// processor id, and for an action the page lacks it is a null token.
        /// </summary>
        internal static async Task<JToken> process(HttpClient client, JToken queue, JToken item, string action, string extra = "") =>
            (await read(await client.PostAsync($"api/indexing/queues/{queue["id"]}/process/bulk", json($"{{\"items\":[\"{item["id"]}\"],\"action\":{{\"id\":\"{action}\"{extra}}}}}"))))[(string)item["id"]];

        /// <summary>
        /// Makes a PDF with the given number of blank pages. The merge fact uses pdf(2) and pdf(1),
        /// so it can expect 3 pages afterwards.
        /// </summary>
        internal static byte[] pdf(int pages)
        {
            using (var document = new PdfSharp.Pdf.PdfDocument())
            using (var stream = new MemoryStream())
            {
                for (var i = 0; i < pages; i++)
                    document.AddPage();
                document.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Opens the bytes in Import mode, which is enough to read the page count without editing
        /// the document.
        /// </summary>
        private static int pageCount(byte[] data)
        {
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(data), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                return document.PageCount;
        }

        /// <summary>
        /// A blank 40 by 30 bitmap saved as PNG gives the converter stage a real image to turn into
        /// a PDF.
        /// </summary>
        private static byte[] png()
        {
            using (var image = new System.Drawing.Bitmap(40, 30))
            using (var stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Creates a page, edits it in place and reads it back. It then checks what a plain user
        /// sees of it and which page requests are refused.
        /// </summary>
        [Fact, HappyPath]
        public async Task TheAdministratorCreatesAndUpdatesAnIndexingPage()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            {
                // The export folder is only stored in the approve configuration here. No item is
                // approved, so nothing is written there.
                var page = await createPage(admin, "/tmp/out");
                // Later requests address the page by this id.
                var id = (string)page["id"];
                // The reply keeps the queue types in the order they were posted.
                Assert.Equal(new[] { "Inbox", "Review" }, page["queues"].Select(q => (string)q["name"]));
                Assert.Equal("/tmp/out", (string)page["actions"]["approve"]["configuration"]["directory"]);

                // The whole reply is edited and PUT back, so every other setting is resent
                // unchanged.
                page["description"] = "Supplier invoices";
                // This assignment only works because the stored page already contains
                // display.list.detail. Otherwise the chained indexers would hit a null.
                page["display"]["list"]["detail"]["showThumbnails"] = true;
                var updated = await read(await admin.PutAsync($"api/administration/indexing/page/{id}", json(page.ToString())));
                Assert.Equal("Supplier invoices", (string)updated["description"]);
                // A separate GET shows that the change was stored and not only echoed by the PUT.
                Assert.True((bool)(await read(await admin.GetAsync($"api/administration/indexing/page/{id}")))["display"]["list"]["detail"]["showThumbnails"]);

                // Users see the page, its configuration and its queue types.
                Assert.Contains(JArray.Parse(await alice.GetStringAsync("api/indexing/pages")), p => (string)p["id"] == id);
                // The page endpoint is reached under api/indexing, not the administration path,
                // which alice may not read.
                Assert.Equal("Invoices", (string)JObject.Parse(await alice.GetStringAsync($"api/indexing/page/{id}"))["name"]);
                // Expected { true, false }: only the first type, Inbox, was posted with default
                // true.
                Assert.Equal(new[] { true, false }, JArray.Parse(await alice.GetStringAsync($"api/indexing/queueTypes?pageId={id}")).Select(t => (bool)t["default"]));

                // A page needs a name and an id without spaces; ids are unique; only administrators edit pages.
                Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("api/administration/indexing/page", json("{\"id\":\"no name\",\"name\":\"\"}"))).StatusCode);
                // Reposts the id of the page just created, under a new name.
                Assert.Equal(HttpStatusCode.InternalServerError, (await admin.PostAsync("api/administration/indexing/page", json($"{{\"id\":\"{id}\",\"name\":\"Again\"}}"))).StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, (await alice.GetAsync($"api/administration/indexing/page/{id}")).StatusCode);
            }
        }

        /// <summary>
        /// Creates a queue for each of the page's two types, then moves the Review queue through
        /// suspended, open and closed.
        /// </summary>
        [Fact, HappyPath]
        public async Task QueuesAreOpenedSuspendedResumedAndClosed()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                // No export folder, because no item is approved in this fact.
                var page = await createPage(admin, null);
                var inbox = await createQueue(admin, page["queues"][0], "North");
                // The same name "North" is accepted here because it is under the other queue type.
                var review = await createQueue(admin, page["queues"][1], "North");
                // Each queue's reply names its type, and the queues follow Inbox then Review
                // because of the index passed.
                Assert.Equal(new[] { "Inbox", "Review" }, new[] { inbox, review }.Select(q => (string)q["type"]["name"]));
                Assert.Equal((string)page["id"], (string)inbox["page"]["id"]);

                // Queue names are unique within a queue type, whatever their case; the type must exist.
                Assert.Equal(HttpStatusCode.InternalServerError, (await admin.PostAsync("api/indexing/queues", json(new { typeId = (Guid)page["queues"][0]["id"], name = "north" }))).StatusCode);
                Assert.Equal(HttpStatusCode.InternalServerError, (await admin.PostAsync("api/indexing/queues", json(new { typeId = Guid.NewGuid(), name = "South" }))).StatusCode);

                // Reads the listing with limit=1000 so that this test's queue is in the returned
                // set. Single throws if the Review queue is missing or listed twice.
                Task<string> status() => admin.GetStringAsync("api/indexing/queues?limit=1000").ContinueWith(t => (string)JObject.Parse(t.Result)["queues"].Single(q => (string)q["id"] == (string)review["id"])["status"]);
                (await admin.PutAsync($"api/indexing/queues/{review["id"]}/suspended", null)).EnsureSuccessStatusCode();
                // The PUT returns before the status changes, so the listing is polled.
                await until(status, s => s == "suspended");
                (await admin.DeleteAsync($"api/indexing/queues/{review["id"]}/suspended")).EnsureSuccessStatusCode();
                // Deleting the suspended flag is what resumes the queue.
                await until(status, s => s == "open");

                // A queue that still holds items stays open.
                await uploadTo(admin, $"{{\"queueId\":\"{inbox["id"]}\"}}", "held.txt", "held");
                // The Inbox queue now holds the upload above, so closing it is refused. The empty
                // Review queue closes on the next line.
                Assert.Equal(HttpStatusCode.InternalServerError, (await admin.PostAsync($"api/indexing/queues/{inbox["id"]}/close", null)).StatusCode);
                (await admin.PostAsync($"api/indexing/queues/{review["id"]}/close", null)).EnsureSuccessStatusCode();
                // Closed shows in the listing only after a delay, like the other status changes.
                await until(status, s => s == "closed");
            }
        }

        /// <summary>
        /// Uploads two items into a page's default queue and approves one into the export folder.
        /// It then checks the export, the history and the refusal of an unknown action, and puts
        /// the completed item back in its queue.
        /// </summary>
        [Fact, HappyPath]
        public async Task AnUploadedItemIsApprovedIntoTheFolderThePageNames()
        {
            // A unique folder under the temp path, so parallel runs do not read each other's
            // exports. It is removed after the clients are disposed.
            var export = Path.Combine(Path.GetTempPath(), "indexing-export-" + Guid.NewGuid().ToString("N"));
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            {
                var page = await createPage(admin, export);
                // Targets the page only. The next upload targets the queue type. Both still reach
                // the same queue.
                var first = await uploadTo(alice, $"{{\"pageId\":\"{page["id"]}\"}}", "inv-1001.txt", "Invoice 1001", "Acme");
                await uploadTo(alice, $"{{\"queueTypeId\":\"{page["queues"][0]["id"]}\"}}", "inv-1002.txt", "Invoice 1002", "Bolt");
                // The upload reply already carries the metadata sent with the file.
                Assert.Equal("Acme", (string)first["file"]["metadata"][0]["value"]);

                // Both went to the default queue of the page's default queue type.
                var queues = JObject.Parse(await alice.GetStringAsync("api/indexing/queues?limit=1000"))["queues"].Where(q => (string)q["type"]["id"] == (string)page["queues"][0]["id"]).ToArray();
                // No queue was created for this type, so the one found was made for these uploads.
                var queue = Assert.Single(queues);
                Assert.Equal("default", (string)queue["name"]);
                // The item rows can appear before their file details, so the wait also requires
                // every file name.
                var listed = await until(() => items(alice, queue, "?includeMetadata=true"), l => l.Count == 2 && l.All(i => (string)i["file"]["name"] != null));
                // Ordering by file name puts inv-1001 (Acme) before inv-1002 (Bolt).
                Assert.Equal(new[] { "Acme", "Bolt" }, listed.OrderBy(i => (string)i["file"]["name"]).Select(i => (string)i["file"]["metadata"][0]["value"]));
                // This item endpoint is addressed by page, queue and item, and it reports the file
                // name as a top-level "name".
                Assert.Equal("inv-1001.txt", (string)JObject.Parse(await alice.GetStringAsync($"api/indexing/pages/{page["id"]}/queues/{queue["id"]}/items/{first["id"]}"))["name"]);

                // Submit on this page runs the approve export and answers with the id of the
                // processor doing it.
                var processor = await process(alice, queue, first, "submit");
                // The status endpoint takes a JSON array of processor ids and keys its reply by
                // id, hence the SelectToken path built from the same id.
                var status = await until(async () => JObject.Parse(await (await alice.PostAsync("api/indexing/processors/status", json($"[\"{processor}\"]"))).Content.ReadAsStringAsync()).SelectToken($"['{processor}'].processor.status"),
                    s => (string)s == "completed");
                // Repeats the final check on the value until returned.
                Assert.Equal("completed", (string)status);
                // The file is exported under its uploaded name. Because includeMetadata is true,
                // an .xml file with the same base name holds the metadata.
                Assert.Equal("Invoice 1001", File.ReadAllText(Path.Combine(export, "inv-1001.txt")));
                Assert.Contains("Acme", File.ReadAllText(Path.Combine(export, "inv-1001.xml")));
                // The queue's processor list holds exactly this one processor.
                Assert.Equal((string)processor, (string)JObject.Parse(await alice.GetStringAsync($"api/indexing/queue/{queue["id"]}/processors"))["processors"].Single()["id"]);
                // The completion event can trail the processor's status, so the history is polled
                // until ItemCompleted is last.
                await until(() => history(alice, first), h => h.Last() == "ItemCompleted");
                // A completed item leaves the queue listing, leaving only the Bolt item.
                await until(() => items(alice, queue), l => l.Count == 1);

                // An action the page does not offer is refused; a completed item can be put back in its queue.
                var second = listed.Single(i => (string)i["id"] != (string)first["id"]);
                // "publish" is not among the page's actions, so the bulk reply has a null entry
                // for the item.
                Assert.Null((string)await process(alice, queue, second, "publish"));
                (await admin.PutAsync($"api/indexing/items/{first["id"]}/enqueue", null)).EnsureSuccessStatusCode();
                // After the enqueue the completed item is listed again next to the Bolt item.
                await until(() => items(alice, queue), l => l.Count == 2);
            }

            // Recursive, because the export holds both the .txt and the .xml file.
            Directory.Delete(export, true);
        }

        /// <summary>
        /// Adds a save action to a page, then shows that save stores changed metadata on the item
        /// and submit exports its own values.
        /// </summary>
        [Fact, HappyPath]
        public async Task FieldsChangedOnAnItemAreSavedAndSubmitted()
        {
            var export = Path.Combine(Path.GetTempPath(), "indexing-fields-" + Guid.NewGuid().ToString("N"));
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                var created = await createPage(admin, export);
                // The page is fetched in full from the administration endpoint and sent back with
                // one action added.
                var page = JObject.Parse(await admin.GetStringAsync($"api/administration/indexing/page/{created["id"]}"));
                // createPage sets only approve and route, so save has to be added before it can be
                // used.
                page["actions"]["save"] = JObject.FromObject(new { enabled = true, buttonName = "Save" });
                await read(await admin.PutAsync($"api/administration/indexing/page/{created["id"]}", json(page)));
                var queue = await createQueue(admin, created["queues"][0], "Fields");
                // The item starts with supplier Acme in a queue created for this fact.
                var item = await uploadTo(admin, $"{{\"queueId\":\"{queue["id"]}\"}}", "fields.txt", "fields", "Acme");
                // Builds the extra fragment for process that replaces the supplier field with the
                // given value.
                string supplier(string value) => $",\"metadata\":[{{\"type\":\"single\",\"id\":\"supplier\",\"name\":\"Supplier\",\"value\":\"{value}\"}}]";

                // Processing waits until the item is listed as active.
                await until(() => items(admin, queue), l => l.Count(i => (string)i["status"] == "active") == 1);
                // Save stores the value without completing the item. The item stays in the queue,
                // which the next wait relies on.
                await process(admin, queue, item, "save", supplier("Bolt"));
                // Single() also checks that the queue still holds just this one item.
                await until(() => items(admin, queue, "?includeMetadata=true"), l => (string)l.Single()["file"]["metadata"][0]["value"] == "Bolt");
                // Submit is sent with a newer value than the saved one.
                var processor = await process(admin, queue, item, "submit", supplier("Crane"));
                await until(async () => (string)JObject.Parse(await (await admin.PostAsync("api/indexing/processors/status", json($"[\"{processor}\"]"))).Content.ReadAsStringAsync()).SelectToken($"['{processor}'].processor.status"),
                    s => s == "completed");
                // The exported XML holds Crane as element text, so the value sent with submit wins
                // over the one saved before.
                Assert.Contains(">Crane<", File.ReadAllText(Path.Combine(export, "fields.xml")));
            }

            Directory.Delete(export, true);
        }

        /// <summary>
        /// Checks the ways an upload request is refused: the wrong content type, an empty target, a
        /// metadata field without an id, an unknown queue and a missing file part.
        /// </summary>
        [Fact]
        public async Task UploadsNeedMetadataAFileAndATarget()
        {
            using (var alice = _site.SignedIn("alice"))
            {
                var file = Encoding.UTF8.GetBytes("text");
                // A plain JSON body instead of multipart form data is refused as an unsupported
                // media type.
                Assert.Equal(HttpStatusCode.UnsupportedMediaType, (await alice.PostAsync("api/indexing/upload", json("{}"))).StatusCode);
                // An empty target object carries no page, queue type or queue. Only the message is
                // checked here.
                var noTarget = await upload(alice, "{\"filename\":\"a.txt\",\"target\":{}}", "a.txt", file);
                Assert.Contains("requires at least one identifier", await noTarget.Content.ReadAsStringAsync());
                // The metadata field has a type and a value but no id, which validation reports by
                // name.
                var noId = await upload(alice, "{\"filename\":\"a.txt\",\"target\":{\"queueId\":\"x\"},\"metadata\":[{\"type\":\"single\",\"value\":\"v\"}]}", "a.txt", file);
                Assert.Equal(HttpStatusCode.BadRequest, noId.StatusCode);
                Assert.Contains("'Id' must not be empty", await noId.Content.ReadAsStringAsync());
                // A well-formed queue id that matches no queue gives a server error, not a
                // validation error.
                Assert.Equal(HttpStatusCode.InternalServerError, (await upload(alice, $"{{\"filename\":\"a.txt\",\"target\":{{\"queueId\":\"{Guid.NewGuid()}\"}}}}", "a.txt", file)).StatusCode);

                // The collection initializer calls Add(content, name, fileName), so this form
                // holds only the metadata part.
                var metadataAlone = new MultipartFormDataContent { { new StringContent("{\"filename\":\"a.txt\"}", Encoding.UTF8, "application/json"), "metadata", "m.json" } };
                Assert.Equal(HttpStatusCode.BadRequest, (await alice.PostAsync("api/indexing/upload", metadataAlone)).StatusCode);
            }
        }

        /// <summary>
        /// Checks that the HTML history screen for an uploaded file shows its creation event, and
        /// that an unknown file gives 404.
        /// </summary>
        [Fact, HappyPath]
        public async Task TheHistoryScreenShowsTheEventsOfAnItemsFile()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            {
                var page = await createPage(admin, null);
                var item = await uploadTo(admin, $"{{\"pageId\":\"{page["id"]}\"}}", "history.txt", "history");
                // The screen is addressed by file id, not item id, and answers OK only once the
                // read model knows the file, so it is polled.
                var screen = await until(async () => await alice.GetAsync($"File/History?fileId={item["file"]["id"]}"), r => r.StatusCode == HttpStatusCode.OK);
                // Events appear as table cells holding the event type name.
                Assert.Contains("<td>ItemCreated</td>", await screen.Content.ReadAsStringAsync());
                Assert.Equal(HttpStatusCode.NotFound, (await alice.GetAsync($"File/History?fileId={Guid.NewGuid()}")).StatusCode);
            }
        }

        /// <summary>
        /// Checks that only one user can hold a claim on an item, that only the holder can release
        /// it, and which events this leaves in the history.
        /// </summary>
        [Fact, HappyPath]
        public async Task AnItemIsClaimedByOneUserAtATime()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            using (var bob = _site.SignedIn("bob"))
            {
                var page = await createPage(admin, null);
                var item = await uploadTo(admin, $"{{\"pageId\":\"{page["id"]}\"}}", "claim.txt", "claim");
                // The same URL claims with PUT, reads the claim with GET and releases it with
                // DELETE.
                var claim = $"api/indexing/items/{item["id"]}/claim";

                (await alice.PutAsync(claim, null)).EnsureSuccessStatusCode();
                // The claim becomes readable only after a delay, so the GET is polled until OK.
                var held = await until(async () => await alice.GetAsync(claim), r => r.StatusCode == HttpStatusCode.OK);
                // The claim reports the signed-in user name of its holder.
                Assert.Equal("alice", (string)JObject.Parse(await held.Content.ReadAsStringAsync())["user"]);
                (await alice.PutAsync(claim, null)).EnsureSuccessStatusCode();

                // A claim held by another user makes bob's claim conflict.
                Assert.Equal(HttpStatusCode.Conflict, (await bob.PutAsync(claim, null)).StatusCode);
                // Only the holder may release a claim.
                Assert.Equal(HttpStatusCode.Forbidden, (await bob.DeleteAsync(claim)).StatusCode);
                Assert.Equal(HttpStatusCode.NoContent, (await alice.DeleteAsync(claim)).StatusCode);
                // After release the claim lookup gives 404.
                await until(async () => (await alice.GetAsync(claim)).StatusCode, s => s == HttpStatusCode.NotFound);
                // The history holds exactly three events, so alice's repeated claim added no
                // second ItemClaimed.
                Assert.Equal(new[] { "ItemCreated", "ItemClaimed", "ItemClaimReleased" }, await history(alice, item));

                // Claiming an item that does not exist gives 404.
                Assert.Equal(HttpStatusCode.NotFound, (await alice.PutAsync($"api/indexing/items/{Guid.NewGuid()}/claim", null)).StatusCode);
            }
        }

        /// <summary>
        /// Routes an item from an Inbox queue to a Review queue on the same page, using the target
        /// lists the route action offers.
        /// </summary>
        [Fact, HappyPath]
        public async Task AnItemIsRoutedToAnotherQueue()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            {
                var page = await createPage(admin, null);
                var inbox = await createQueue(admin, page["queues"][0], "Inbox 1");
                var review = await createQueue(admin, page["queues"][1], "Review 1");
                var item = await uploadTo(alice, $"{{\"queueId\":\"{inbox["id"]}\"}}", "route.txt", "route");

                // The route action's page targets include this page because the page's route
                // action sets userSelectablePage.
                Assert.Contains(JArray.Parse(await alice.GetStringAsync($"api/indexing/items/{item["id"]}/actions/route/targets/pages")), p => (string)p["id"] == (string)page["id"]);
                // The queue targets are listed per page, through targetPageId.
                var targets = JArray.Parse(await alice.GetStringAsync($"api/indexing/items/{item["id"]}/actions/route/targets/queues?targetPageId={page["id"]}"));
                Assert.Contains(targets, q => (string)q["id"] == (string)review["id"]);

                // The frontend entry of type queue-selection names the target queue and page, and
                // carries a comment.
                await process(alice, inbox, item, "route", $",\"frontend\":[{{\"type\":\"queue-selection\",\"queueId\":\"{review["id"]}\",\"pageId\":\"{page["id"]}\",\"comments\":\"check the amount\"}}]");
                // The item shows up in the target queue after a delay. After that wait, the source
                // queue is expected to be empty straight away.
                await until(() => items(alice, review), l => l.Count == 1);
                Assert.Empty(await items(alice, inbox));
                Assert.Contains("ItemRouted", await history(alice, item));
            }
        }

        /// <summary>
        /// Merges a one-page PDF item into a two-page one, then checks the queue, the history and
        /// the merged file. It also checks that bad merge requests change nothing.
        /// </summary>
        [Fact, HappyPath]
        public async Task PdfItemsAreMergedIntoOne()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                var page = await createPage(admin, null);
                var queue = await createQueue(admin, page["queues"][0], "Merge");
                // The target item holds a two-page PDF. The source item on the next line holds one
                // page.
                var target = await read(await upload(admin, $"{{\"filename\":\"a.pdf\",\"target\":{{\"queueId\":\"{queue["id"]}\"}}}}", "a.pdf", pdf(2), "application/pdf"));
                var source = await read(await upload(admin, $"{{\"filename\":\"b.pdf\",\"target\":{{\"queueId\":\"{queue["id"]}\"}}}}", "b.pdf", pdf(1), "application/pdf"));

                (await admin.PostAsync($"api/indexing/items/{target["id"]}/merge", json(new { target = (Guid)target["id"], sources = new[] { (Guid)target["id"], (Guid)source["id"] } }))).EnsureSuccessStatusCode();

                // The source list names the target too, and only the target is left once the merge
                // reaches the read model.
                var left = Assert.Single(await until(() => items(admin, queue), l => l.Count == 1));
                Assert.Equal((string)target["id"], (string)left["id"]);
                Assert.Contains("ItemsMerged", await history(admin, target));
                // The merged bytes are read through the item's file data route, using the file id
                // of the remaining item.
                var merged = await admin.GetByteArrayAsync($"api/indexing/pages/{page["id"]}/queues/{queue["id"]}/items/{target["id"]}/files/{left["file"]["id"]}/data");
                // 2 pages from the target plus 1 from the source gives 3.
                Assert.Equal(3, pageCount(merged));

                // Sources must stand in one queue: unknown ones stop the merge before anything changes.
                Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync($"api/indexing/items/{target["id"]}/merge", json(new { sources = new[] { Guid.NewGuid() } }))).StatusCode);
                // A JSON null body is refused as well.
                Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync($"api/indexing/items/{target["id"]}/merge", json("null"))).StatusCode);
                // The refused requests left the single merged item in place.
                Assert.Single(await items(admin, queue));
            }
        }

        /// <summary>
        /// Gives a page a converter pre-processing stage, uploads a PNG and checks that the item is
        /// listed as a PDF once the stage has run.
        /// </summary>
        [Fact, HappyPath]
        public async Task AnImageIsConvertedToPdfBeforeItWaitsInItsQueue()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                // The stage array is passed raw into the page's preProcessing. The stage gets a
                // fresh GUID id and a processor of type converter.
                var page = await createPage(admin, null, $"[{{\"id\":\"{Guid.NewGuid()}\",\"name\":\"To PDF\",\"processor\":{{\"type\":\"converter\"}}}}]");
                // The upload names the file scan.png with type image/png. The listing below
                // expects it renamed to scan.pdf.
                var item = await read(await upload(admin, $"{{\"filename\":\"scan.png\",\"target\":{{\"pageId\":\"{page["id"]}\"}}}}", "scan.png", png(), "image/png"));
                // This listing can run before the upload is processed, so the default queue exists
                // as soon as the upload is accepted.
                var queue = JObject.Parse(await admin.GetStringAsync("api/indexing/queues?limit=1000"))["queues"].Single(q => (string)q["type"]["id"] == (string)page["queues"][0]["id"]);

                // The converted name and the processor's completion reach the read model one after the other.
                var listed = await until(() => items(admin, queue), l => l.Count == 1 && (string)l[0]["file"]["name"] == "scan.pdf"
                    && (string)l[0]["preProcessing"]["processors"][0]["status"] == "complete");
                // The listing exposes pre-processing as processors, then stages, then jobs. The
                // one job of the one stage is expected to have succeeded.
                Assert.Equal("succeeded", (string)listed[0]["preProcessing"]["processors"][0]["stages"][0]["jobs"][0]["status"]);
                // No thumbnail is made before the thumbnail job runs for the page.
                Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/indexing/items/{item["id"]}/thumbnail")).StatusCode);
            }
        }

        /// <summary>
        /// Gives a page a priraTor pre-processing stage whose targetId is a fresh GUID, so the
        /// stage names no known target. It then checks that the item ends as failedToIndex.
        /// </summary>
        [Fact]
        public async Task AnItemWhoseCaptureServerIsUnknownFailsToIndex()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                // completedPath is required in the stage configuration, but this fact never
                // reaches it.
                var page = await createPage(admin, null, $"[{{\"id\":\"{Guid.NewGuid()}\",\"name\":\"Server\",\"processor\":{{\"type\":\"priraTor\",\"targetId\":\"{Guid.NewGuid()}\",\"completedPath\":\"Completed\"}}}}]");
                await uploadTo(admin, $"{{\"pageId\":\"{page["id"]}\"}}", "server.txt", "server");
                var queue = JObject.Parse(await admin.GetStringAsync("api/indexing/queues?limit=1000"))["queues"].Single(q => (string)q["type"]["id"] == (string)page["queues"][0]["id"]);

                // The item is listed before its failure, so the wait requires the failedToIndex
                // status.
                var item = (await until(() => items(admin, queue), l => l.Count == 1 && (string)l[0]["status"] == "failedToIndex"))[0];
                // The failure is recorded on the stage's one job.
                Assert.Equal("failed", (string)item["preProcessing"]["processors"][0]["stages"][0]["jobs"][0]["status"]);
                // The queue's own view counts the item's failure under preProcessing errors.
                Assert.Equal(1, (int)JObject.Parse(await admin.GetStringAsync($"api/indexing/queues/{queue["id"]}"))["preProcessing"]["errors"]);
            }
        }

        /// <summary>
        /// Searches a page's items by file name and by history user, and checks the page's search
        /// parameters and the full-text search endpoint.
        /// </summary>
        [Fact, HappyPath]
        public async Task ItemsAreSearchedByFileAndHistory()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            {
                var page = await createPage(admin, null);
                // A unique prefix for both file names, so the name search finds only this fact's
                // files.
                var name = $"s{Guid.NewGuid():N}";
                await uploadTo(admin, $"{{\"pageId\":\"{page["id"]}\"}}", name + "-1.txt", "one");
                var second = await uploadTo(admin, $"{{\"pageId\":\"{page["id"]}\"}}", name + "-2.txt", "two");
                (await alice.PutAsync($"api/indexing/items/{second["id"]}/claim", null)).EnsureSuccessStatusCode();

                // The page's search description lists subjects, each with the parameters it can be
                // searched by.
                var parameters = JObject.Parse(await admin.GetStringAsync($"api/indexing/search?pageId={page["id"]}"));
                // The parameter ids of the first subject, in the order the server gives them.
                Assert.Equal(new[] { "name", "id", "event", "user" }, parameters["subjects"][0]["parameters"].Select(p => (string)p["id"]));

                // Sends one constraint against this page as the only subject. The item ids are
                // gathered from every page and queue in the reply.
                async Task<string[]> search(string id, string type, string value) =>
                    (await read(await admin.PostAsync("api/indexing/search", json(new { constraints = new[] { new { id, type, value } }, subjects = new[] { new { id = (string)page["id"] } } }))))
                    .SelectTokens("pages[*].queues[*].items[*].id").Select(t => (string)t).ToArray();
                // The constraint value is only the prefix, so both files matching it shows that
                // the name search matches part of a name.
                await until(() => search("name", "file", name), found => found.Length == 2);
                // Only the claimed second item has alice in its history.
                Assert.Equal(new[] { (string)second["id"] }, await until(() => search("user", "history", "alice"), found => found.Length == 1));
                // The file search finds items of any status; this one only active items, which an upload becomes after processing.
                await until(async () => (await read(await admin.PostAsync("api/indexing/riasearch", json($"\"{name}\"")))).Count(), n => n == 2);

                // Searching a page needs the page's search permission.
                Assert.Equal(HttpStatusCode.Forbidden, (await alice.GetAsync($"api/indexing/search?pageId={page["id"]}")).StatusCode);
            }
        }

        /// <summary>
        /// Creates an upload record on a page first and sends its bytes in a second request. It
        /// then checks that the file shows up in the page's default queue, and which follow-up
        /// requests are refused.
        /// </summary>
        [Fact, HappyPath]
        public async Task AFileIsUploadedInTwoSteps()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            {
                var page = await createPage(admin, null);
                // The first step carries only the file name and page id, and returns the id of the
                // pending upload.
                var created = await read(await alice.PostAsync("api/page/ria/upload", json(new { filename = "two-step.txt", pageId = (string)page["id"] })));
                // The data for this upload is posted to its own URL.
                var data = $"api/page/ria/upload/{created["id"]}/data";
                (await alice.PostAsync(data, new ByteArrayContent(Encoding.UTF8.GetBytes("two steps")))).EnsureSuccessStatusCode();

                var queue = JObject.Parse(await alice.GetStringAsync("api/indexing/queues?limit=1000"))["queues"].Single(q => (string)q["type"]["id"] == (string)page["queues"][0]["id"]);
                // The item is listed before its file details, so the wait also requires the file
                // name.
                Assert.Equal("two-step.txt", (string)(await until(() => items(alice, queue), l => l.Count == 1 && (string)l[0]["file"]["name"] != null))[0]["file"]["name"]);

                // An upload takes its data once; a page is needed, and must exist.
                Assert.Equal(HttpStatusCode.InternalServerError, (await alice.PostAsync(data, new ByteArrayContent(new byte[1]))).StatusCode);
                // Leaving out pageId is refused with 400.
                Assert.Equal(HttpStatusCode.BadRequest, (await alice.PostAsync("api/page/ria/upload", json(new { filename = "x.txt" }))).StatusCode);
                // A page id that matches no page gives 500.
                Assert.Equal(HttpStatusCode.InternalServerError, (await alice.PostAsync("api/page/ria/upload", json(new { filename = "x.txt", pageId = "missing" }))).StatusCode);
            }
        }

        /// <summary>
        /// Creates a page whose permissions grant only alice, then shows that bob can neither start
        /// an upload there nor read the data of alice's file.
        /// </summary>
        [Fact]
        public async Task APageOnlyAliceMayViewRefusesBobItsUploadsAndFiles()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            using (var bob = _site.SignedIn("bob"))
            {
                var id = $"p{Guid.NewGuid():N}";
                // The page has a single default queue type and one user grant, for alice.
                var page = await read(await admin.PostAsync("api/administration/indexing/page", json(
                    $"{{\"id\":\"{id}\",\"name\":\"Private\",\"queues\":[{{\"type\":\"shared\",\"name\":\"Inbox\",\"default\":true}}]," +
                    "\"permissions\":{\"users\":[{\"grant\":true,\"principal\":{\"type\":\"user\",\"id\":\"alice\",\"name\":\"alice\"}}]}}")));
                // bob is refused before any upload record is made.
                Assert.Equal(HttpStatusCode.Forbidden, (await bob.PostAsync("api/page/ria/upload", json(new { filename = "x.txt", pageId = id }))).StatusCode);

                var item = await uploadTo(alice, $"{{\"pageId\":\"{id}\"}}", "private.txt", "private");
                var queue = JObject.Parse(await alice.GetStringAsync("api/indexing/queues?limit=1000"))["queues"].Single(q => (string)q["type"]["id"] == (string)page["queues"][0]["id"]);
                var listed = (await until(() => items(alice, queue), l => l.Count == 1 && (string)l[0]["file"]["name"] != null))[0];
                // The file data URL nests page, queue, item and file ids, where the file id comes
                // from the listing.
                var data = $"api/indexing/pages/{id}/queues/{queue["id"]}/items/{item["id"]}/files/{listed["file"]["id"]}/data";
                // alice reads back the exact text she uploaded.
                Assert.Equal("private", await alice.GetStringAsync(data));
                // For bob the file is reported as not found, not as forbidden.
                Assert.Equal(HttpStatusCode.NotFound, (await bob.GetAsync(data)).StatusCode);
            }
        }

        /// <summary>
        /// Checks that the indexing screens redirect to the licence status page, and how the
        /// pre-processor operations answer GET and POST.
        /// </summary>
        [Fact]
        public async Task TheIndexingScreensNeedTheLicence()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                // The page gives the screens real page ids to be refused on.
                var page = await createPage(admin, null);
                // No licence is shipped, so the RIA module's screens refuse every user.
                foreach (var screen in new[] { $"indexing/pages/{page["id"]}", $"indexing/pages/{page["id"]}/queues", "indexing/searchall" })
                    Assert.StartsWith("/License/Status?message=", (await admin.GetAsync(screen)).Headers.Location?.OriginalString);

                // A pre-processor is retried, skipped, cancelled or removed by a post; a link followed finds nothing.
                foreach (var operation in new[] { "retry", "skip", "cancel", "remove" })
                {
                    // Each operation uses a fresh GUID, so no pre-processor matches it.
                    Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"indexing/preprocessors/{Guid.NewGuid()}/{operation}")).StatusCode);
                    // A missing Location header makes StartsWith fail, so a POST that is not
                    // redirected fails the test.
                    Assert.StartsWith("/License/Status?message=", (await admin.PostAsync($"indexing/preprocessors/{Guid.NewGuid()}/{operation}", null)).Headers.Location?.OriginalString);
                }
            }
        }
    }
}
