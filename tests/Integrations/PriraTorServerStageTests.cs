/*
 * Drives the running site over HTTP as an administrator against a PriraTorServerStandIn started
 * for this test, with its data in a folder beside the site directory. One page's approve action is
 * configured to upload to the server's Invoices route, whose folder is Completed. Two items are
 * uploaded and submitted, and once each processor reports completed, the delivered file is read
 * from that folder. A second page pre-processes through the same instance, so uploading the same
 * name there brings back the server's edited copy. Helpers such as createPage, uploadTo, items,
 * process, until, json and read come from the static IndexingSiteTests import.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PriraTor.Libraries.Testing.Shared;
using Stubs.PriraTorServer;
using WelroMex.Tests.Harness;
using Xunit;
using static WelroMex.Tests.Indexing.IndexingSiteTests;

namespace WelroMex.Tests.Integrations
{
    /// <summary>
    /// The indexing stages that talk to the capture server: approving an item uploads it to a route of the
    /// server (the stand-in on 127.0.0.1), and a pre-processing stage takes the processed copy back from the
    /// server's completed folder.
    /// </summary>
    [Collection("site")]
    public class PriraTorServerStageTests
    {
        private readonly SiteFixture _site;

        public PriraTorServerStageTests(SiteFixture site)
        {
            _site = site;
        }

        [Fact, HappyPath]
        public async Task AnApprovedItemIsSentToTheServerAndComesBackThroughPreProcessing()
        {
            // The folder name is a new GUID, so nothing is shared with other runs; the server
            // writes route output under its folders subfolder.
            var data = Path.Combine(_site.SiteDirectory, "..", "prirator-" + Guid.NewGuid().ToString("N"));
            using (var server = new PriraTorServerStandIn(SiteFixture.freePort(), data))
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                server.AddRoute("Invoices", "Completed");
                server.Start();
                // Registers the server as an instance through the administration API; the returned
                // id is the targetId both page configurations below use.
                var instance = (string)(await read(await admin.PostAsync("api/administration/prirator/instances/create", json(new { name = "Capture", endpoint = server.BaseUrl.AbsoluteUri }))))["id"];

                var sending = await createPage(admin, null);
                var page = JObject.Parse(await admin.GetStringAsync($"api/administration/indexing/page/{sending["id"]}"));
                // The page is fetched whole, only its approve configuration is replaced, and the
                // whole page is put back, so its other settings stay as the site returned them.
                page["actions"]["approve"]["configuration"] = JObject.FromObject(new { type = "prirator", targetId = instance, routeName = "Invoices" });
                await read(await admin.PutAsync($"api/administration/indexing/page/{sending["id"]}", json(page)));

                var item = await uploadTo(admin, $"{{\"pageId\":\"{sending["id"]}\"}}", "scan-17.txt", "Invoice 17");
                // The queue is picked out of all queues by matching the type id of the page's
                // first queue.
                var queue = JObject.Parse(await admin.GetStringAsync("api/indexing/queues?limit=1000"))["queues"].Single(q => (string)q["type"]["id"] == (string)sending["queues"][0]["id"]);
                // The single item is waited for until it has a file name, and only then is it
                // submitted.
                await until(() => items(admin, queue), l => l.Count == 1 && (string)l[0]["file"]["name"] != null);
                var processor = await process(admin, queue, item, "submit");
                // The status endpoint takes a JSON array of processor ids and answers keyed by id,
                // so the token path reads this processor's status until it is completed.
                await until(async () => (string)JObject.Parse(await (await admin.PostAsync("api/indexing/processors/status", json($"[\"{processor}\"]"))).Content.ReadAsStringAsync()).SelectToken($"['{processor}'].processor.status"),
                    s => s == "completed");
                // Route Invoices maps to folder Completed, so the file arrives there under its
                // uploaded name.
                var delivered = Path.Combine(data, "folders", "Completed", "scan-17.txt");
                Assert.Equal("Invoice 17", File.ReadAllText(delivered));

                // A subject that is itself an XML file keeps apart from the metadata sent beside it.
                var order = await uploadTo(admin, $"{{\"pageId\":\"{sending["id"]}\"}}", "order-18.xml", "<order>18</order>");
                // With two items now in the queue, the wait matches the new item by id instead of
                // by count.
                await until(() => items(admin, queue), l => l.Any(i => (string)i["id"] == (string)order["id"] && (string)i["file"]["name"] != null));
                var sent = await process(admin, queue, order, "submit");
                await until(async () => (string)JObject.Parse(await (await admin.PostAsync("api/indexing/processors/status", json($"[\"{sent}\"]"))).Content.ReadAsStringAsync()).SelectToken($"['{sent}'].processor.status"),
                    s => s == "completed");
                Assert.Equal("<order>18</order>", File.ReadAllText(Path.Combine(data, "folders", "Completed", "order-18.xml")));

                // The same name uploaded to a page that pre-processes through the server gets the server's copy.
                File.WriteAllText(delivered, "Invoice 17, processed");
                // The doubled braces belong to the interpolated string; the processor names the
                // instance and the Completed folder, where the delivered file was just
                // overwritten, so any matching content must come from the server.
                var receiving = await createPage(admin, null, $"[{{\"id\":\"{Guid.NewGuid()}\",\"name\":\"Server\",\"processor\":{{\"type\":\"priraTor\",\"targetId\":\"{instance}\",\"completedPath\":\"Completed\"}}}}]");
                var copy = await uploadTo(admin, $"{{\"pageId\":\"{receiving["id"]}\"}}", "scan-17.txt", "Invoice 17");
                var inbox = JObject.Parse(await admin.GetStringAsync("api/indexing/queues?limit=1000"))["queues"].Single(q => (string)q["type"]["id"] == (string)receiving["queues"][0]["id"]);
                // The item is taken once its first pre-processor reports complete; its file id is
                // then used to read the stored data.
                var waiting = (await until(() => items(admin, inbox), l => l.Count == 1 && (string)l[0]["preProcessing"]["processors"][0]["status"] == "complete"))[0];
                var fileId = (string)waiting["file"]["id"];
                // The page received "Invoice 17" yet returns the overwritten text, which shows
                // pre-processing replaced the upload with the server's copy.
                Assert.Equal("Invoice 17, processed", await admin.GetStringAsync($"api/indexing/pages/{receiving["id"]}/queues/{inbox["id"]}/items/{copy["id"]}/files/{fileId}/data"));
            }
        }
    }
}
