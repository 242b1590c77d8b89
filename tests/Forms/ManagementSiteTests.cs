/*
 * Drives the forms management endpoints of a running site end to end with signed-in clients, and
 * checks status codes and JSON bodies. Each test first creates its own forms page with a random
 * id, so the tests can share one site without seeing each other's campaigns or forms. Write
 * commands are checked at once. Reads of campaigns and forms go through eventually, which polls
 * until the read model reflects the earlier commands. The dispatch test also points the site's
 * notification SMTP settings at a local SmtpSink and reads the mail files it collects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using PriraTor.Libraries.Testing.Shared;
using Stubs.SmtpReceiver;
using WelroMex.Tests.Harness;
using Xunit;

namespace WelroMex.Tests.Forms
{
    /// <summary>
    /// The forms management jobs (api/page/forms/{pageId}/management, api/page/form/{pageId}/dispatch and the
    /// review actions of DFA/Approve) through the running site. The read model follows the commands through
    /// the bus, so reads wait for it.
    /// </summary>
    [Collection("site")]
    public class ManagementSiteTests
    {
        /// <summary>
        /// The running site handed in through the constructor; it gives the base address and
        /// produces signed-in clients.
        /// </summary>
        private readonly SiteFixture _site;

        public ManagementSiteTests(SiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// Sends one request synchronously and returns the status and raw body without asserting,
        /// so callers can check error codes too. A non-null json object is serialized through
        /// JObject.FromObject as a UTF-8 JSON body. With null json no content is sent, as in the
        /// close and open PUTs.
        /// </summary>
        private static (HttpStatusCode status, string body) send(HttpClient client, HttpMethod method, string url, object json = null)
        {
            var request = new HttpRequestMessage(method, url);
            if (json != null)
                request.Content = new StringContent(JObject.FromObject(json).ToString(), Encoding.UTF8, "application/json");
            // The response is disposed only after its body has been read inside the using.
            using (var response = client.SendAsync(request).GetAwaiter().GetResult())
                return (response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        /// <summary>
        /// Fails the test unless the answer is 200, then parses the body; JObject.Parse throws if
        /// the body is not a JSON object.
        /// </summary>
        private static JObject get(HttpClient client, string url)
        {
            var (status, body) = send(client, HttpMethod.Get, url);
            Assert.Equal(HttpStatusCode.OK, status);
            return JObject.Parse(body);
        }

        /// <summary>
        /// Reads once, then up to 100 more times 100 ms apart (about ten seconds in all) until done
        /// holds. The predicate must cope with a missing value, because campaignOf returns null
        /// until the campaign appears. On timeout the assertion message carries the last value,
        /// which for a JObject prints as JSON. The value that satisfied the predicate is returned,
        /// so callers assert on that same snapshot.
        /// </summary>
        private static T eventually<T>(Func<T> read, Func<T, bool> done)
        {
            var value = read();
            for (var i = 0; i < 100 && !done(value); i++)
            {
                Thread.Sleep(100);
                value = read();
            }

            Assert.True(done(value), "the read model did not follow: " + value);
            return value;
        }

        /// <summary>
        /// Creates a fresh page with one custom field OrderNumber and no sharing links, and
        /// requires authentication with empty user and manager lists. The id is "mf" plus the first
        /// eight hex digits of a new GUID. The page name "Orders " plus id is what the dispatch
        /// test expects as the mail subject.
        /// </summary>
        private static string page(HttpClient admin)
        {
            var id = "mf" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Post, "api/administration/forms/page", new { id, name = "Orders " + id, fields = new object[] { new { type = "custom", id = "OrderNumber", name = "Order number" } }, sharing = new { links = new object[0] }, permissions = new { requiresAuthentication = true, users = new object[0], managers = new object[0] } }).status);
            return id;
        }

        /// <summary>
        /// Returns the new campaign's id from the response. A missing expiry is still sent, as a
        /// JSON null, because JObject.FromObject keeps null properties by default.
        /// </summary>
        private static Guid campaign(HttpClient admin, string pageId, string name, DateTimeOffset? expiry = null)
        {
            var (status, body) = send(admin, HttpMethod.Post, $"api/page/forms/{pageId}/management/campaigns", new { name, expiry });
            Assert.Equal(HttpStatusCode.OK, status);
            return (Guid)JObject.Parse(body)["id"];
        }

        /// <summary>
        /// The default route "forms" returns a savedId and a token. The "sessions" route is the
        /// other way to create a saved form, and it also returns a savedId.
        /// </summary>
        private static JObject form(HttpClient admin, string pageId, object payload, string route = "forms")
        {
            var (status, body) = send(admin, HttpMethod.Post, $"api/page/forms/{pageId}/management/{route}", payload);
            Assert.Equal(HttpStatusCode.OK, status);
            return JObject.Parse(body);
        }

        /// <summary>
        /// Searches the full campaign list of the page by id; the result is null while the read
        /// model has not caught up.
        /// </summary>
        private static JObject campaignOf(HttpClient admin, string pageId, Guid id) =>
            (JObject)get(admin, $"api/page/forms/{pageId}/management/campaigns")["campaigns"].FirstOrDefault(c => (Guid)c["id"] == id);

        /// <summary>
        /// Covers the campaign lifecycle: creation with and without expiry, rename, close, reopen
        /// and the name filter.
        /// </summary>
        [Fact, HappyPath]
        public void CampaignsAreCreatedRenamedClosedOpenedAndExpire()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                var pageId = page(admin);
                var spring = campaign(admin, pageId, "Spring", new DateTimeOffset(2030, 1, 1, 0, 0, 0, TimeSpan.Zero));
                var autumn = campaign(admin, pageId, "Autumn");
                // Waits for both campaigns in one poll. Newtonsoft turns ISO date strings into
                // Date tokens, so the first campaign's expiry must read back as a date.
                eventually(() => campaignOf(admin, pageId, spring), c => c?["expiry"]?.Type == JTokenType.Date && campaignOf(admin, pageId, autumn) != null);

                // Renames the campaign and sets its expiry in the same PUT. The wait below reads
                // name and expiry from the snapshot in which the status is already closed.
                Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Put, $"api/page/forms/{pageId}/management/campaigns/{autumn}", new { name = "Autumn 2027", expiry = "2027-03-01T00:00:00Z" }).status);
                Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Put, $"api/page/forms/{pageId}/management/campaigns/{autumn}/close").status);
                var closed = eventually(() => campaignOf(admin, pageId, autumn), c => (string)c["status"] == "closed");
                Assert.Equal("Autumn 2027", (string)closed["name"]);
                Assert.Equal(new DateTimeOffset(2027, 3, 1, 0, 0, 0, TimeSpan.Zero), (DateTimeOffset)closed["expiry"]);

                // Reopened, and a name alone takes the expiry away; the name filter finds it.
                Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Put, $"api/page/forms/{pageId}/management/campaigns/{autumn}/open").status);
                Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Put, $"api/page/forms/{pageId}/management/campaigns/{autumn}", new { name = "Autumn 2027" }).status);
                // The expiry key must still be present with a null value: c["expiry"].Type would
                // throw if the key were absent.
                eventually(() => campaignOf(admin, pageId, autumn), c => (string)c["status"] == "open" && c["expiry"].Type == JTokenType.Null);
                // The filter "Autumn" matches "Autumn 2027" by part of its name, and it is the
                // only match among the two campaigns of this page.
                Assert.Single(get(admin, $"api/page/forms/{pageId}/management/campaigns?name=Autumn")["campaigns"]);
            }
        }

        /// <summary>
        /// Covers creating forms by both routes, reading one, moving forms between campaigns,
        /// setting a contact, and the campaign filter and summary.
        /// </summary>
        [Fact, HappyPath]
        public void FormsAreCreatedListedAssignedAndGivenContacts()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                var pageId = page(admin);
                var spring = campaign(admin, pageId, "Spring");
                eventually(() => campaignOf(admin, pageId, spring), c => c != null);
                // The notification address given at creation becomes the form's contact email, as
                // the read of this form below shows.
                var first = form(admin, pageId, new { campaignId = spring, notificationAddress = "carol@example.org" });
                var second = form(admin, pageId, new { }, "sessions");
                // The token returned for a new form is ten characters long.
                Assert.Equal(10, ((string)first["token"]).Length);
                var secondId = (Guid)second["savedId"];

                // Both routes create forms on the same list, each with the status "saved".
                var forms = eventually(() => get(admin, $"api/page/forms/{pageId}/management/forms"), f => (int)f["total"] == 2);
                Assert.All(forms["forms"], f => Assert.Equal("saved", (string)f["status"]));
                var one = get(admin, $"api/page/forms/{pageId}/management/forms/{first["savedId"]}");
                Assert.Equal("carol@example.org", (string)one["form"]["contact"]["email"]);
                Assert.Equal("Spring", (string)one["campaign"]["name"]);

                // Three commands go out before one wait: the second form joins Spring, the first
                // leaves its campaign, and the second gets a contact. After that the Spring filter
                // must list only the second form, with the new email.
                Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Put, $"api/page/forms/{pageId}/management/forms/{secondId}/campaign/{spring}").status);
                Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Delete, $"api/page/forms/{pageId}/management/forms/{first["savedId"]}/campaign").status);
                Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Post, $"api/page/forms/{pageId}/management/forms/{secondId}/contact", new { email = "dave@example.org" }).status);
                var inSpring = eventually(() => get(admin, $"api/page/forms/{pageId}/management/forms?campaignId={spring}"),
                    f => (int)f["total"] == 1 && (string)f["forms"][0]["contact"]?["email"] == "dave@example.org");
                Assert.Equal(secondId, (Guid)inSpring["forms"][0]["id"]);
                // The summary counts both forms as active, whether or not they are in a campaign.
                Assert.Equal(2, (int)get(admin, $"api/page/forms/{pageId}/management/summary")["active"]);
            }
        }

        /// <summary>
        /// Drives the DFA/Approve review actions against a form that was saved but never submitted.
        /// </summary>
        [Fact, HappyPath]
        public void ReviewDeletesAFormAndRefusesToApproveOneNotSubmitted()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                var pageId = page(admin);
                var id = (Guid)form(admin, pageId, new { })["savedId"];
                eventually(() => (int)get(admin, $"api/page/forms/{pageId}/management/forms")["total"], n => n == 1);
                // Posts the action as the form field ewa.action with the administrator's cookies
                // and returns only the status. Redirects are not followed, so a redirect arrives
                // as 302.
                HttpStatusCode review(Guid formId, string action)
                {
                    using (var response = admin.PostAsync($"DFA/Approve/{formId}", new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("ewa.action", action) })).GetAwaiter().GetResult())
                        return response.StatusCode;
                }

                // Approval and rejection wait for a submission: the form is only saved.
                Assert.Equal(HttpStatusCode.InternalServerError, review(id, "approve"));
                Assert.Equal(HttpStatusCode.InternalServerError, review(id, "reject"));
                // An unknown id answers 404 with the delete action.
                Assert.Equal(HttpStatusCode.NotFound, review(Guid.NewGuid(), "delete"));
                // Deleting a saved form answers with a redirect rather than 200.
                Assert.Equal(HttpStatusCode.Redirect, review(id, "delete"));
                // The deleted form can still be read by id, with the status "deleted".
                eventually(() => get(admin, $"api/page/forms/{pageId}/management/forms/{id}"), f => (string)f["form"]["status"] == "deleted");
                // No poll is needed here, since the wait above already saw the deletion; the list
                // leaves deleted forms out of its total.
                Assert.Equal(0, (int)get(admin, $"api/page/forms/{pageId}/management/forms")["total"]);
            }
        }

        /// <summary>
        /// Dispatch creates one form per address in the campaign, mails each link, and is refused
        /// for non-administrators.
        /// </summary>
        [Fact, HappyPath]
        public void DispatchCreatesAFormPerAddressAndMailsIt()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var mail = new SmtpSink())
            {
                var pageId = page(admin);
                var mailing = campaign(admin, pageId, "Mailing");
                eventually(() => campaignOf(admin, pageId, mailing), c => c != null);
                // Points the site's notification mail at the sink on loopback without transport
                // security. emailUrl is the base address without its trailing slash, and the link
                // check below expects mail links to start with it.
                Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Post, "administration/notifications/smtp", new { smtpHostName = "127.0.0.1", smtpPort = mail.Port, smtpSecurity = "None", smtpFromAdddress = "forms@example.org", emailUrl = _site.BaseAddress.ToString().TrimEnd('/') }).status);

                var (status, body) = send(admin, HttpMethod.Post, $"api/page/form/{pageId}/dispatch", new { addresses = new[] { "erin@example.org", "frank@example.org" }, campaignId = mailing, metadata = new[] { new { id = "OrderNumber", value = "PO-77" } } });
                // The response body becomes the failure message if the dispatch fails.
                Assert.True(status == HttpStatusCode.OK, body);
                // Checked without polling, so the mails must already be in the sink when the
                // dispatch answers. Recipients are sorted because their order is not fixed.
                Assert.Equal(new[] { "erin@example.org", "frank@example.org" }, mail.Recipients.OrderBy(r => r));
                Assert.Contains("Subject: Orders " + pageId, mail.Messages[0]);
                // The two dispatched forms show up in the campaign's list once the read model
                // follows.
                var forms = eventually(() => get(admin, $"api/page/forms/{pageId}/management/forms?campaignId={mailing}"), f => (int)f["total"] == 2);

                // The mail's link opens its dispatched form, filled with the metadata the dispatch gave.
                var link = Regex.Match(mail.Messages[0].Replace("=\r\n", "").Replace("=3D", "="), "href=\"([^\"]+)\"").Groups[1].Value;
                // BaseAddress already ends with "/", so the expected URL adds no separator before
                // DFA/Generate.
                Assert.Contains(forms["forms"], f => link == $"{_site.BaseAddress}DFA/Generate/{pageId}?formId={f["id"]}");
                // The link is absolute, so HttpClient uses it as it is and ignores BaseAddress.
                var opened = send(admin, HttpMethod.Get, link);
                Assert.Equal(HttpStatusCode.OK, opened.status);
                Assert.Contains("name=\"OrderNumber\"", opened.body);
                Assert.Contains("PO-77", opened.body);

                // Only administrators dispatch.
                using (var bob = _site.SignedIn("bob"))
                    Assert.Equal(HttpStatusCode.Unauthorized, send(bob, HttpMethod.Post, $"api/page/form/{pageId}/dispatch", new { addresses = new[] { "x@example.org" } }).status);
            }
        }

        /// <summary>
        /// Checks validation errors, unknown ids, cross-page campaigns and the refusals given to a
        /// non-administrator.
        /// </summary>
        [Fact]
        public void ManagementRefusesMistakesAndOtherUsers()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var bob = _site.SignedIn("bob"))
            {
                var pageId = page(admin);
                var other = page(admin);
                var spring = campaign(admin, pageId, "Spring");
                eventually(() => campaignOf(admin, pageId, spring), c => c != null);
                var id = (Guid)form(admin, pageId, new { })["savedId"];
                var unknown = Guid.NewGuid();
                var management = $"api/page/forms/{pageId}/management";

                // An empty campaign name is a bad request, and a second "Spring" on the same page
                // is a conflict.
                Assert.Equal(HttpStatusCode.BadRequest, send(admin, HttpMethod.Post, $"{management}/campaigns", new { name = "" }).status);
                Assert.Equal(HttpStatusCode.Conflict, send(admin, HttpMethod.Post, $"{management}/campaigns", new { name = "Spring" }).status);
                Assert.Equal(HttpStatusCode.NotFound, send(admin, HttpMethod.Put, $"{management}/campaigns/{unknown}/close").status);
                Assert.Equal(HttpStatusCode.NotFound, send(admin, HttpMethod.Put, $"{management}/campaigns/{unknown}", new { name = "x" }).status);
                // Spring belongs to the first page, so creating a form on the other page with it
                // is a bad request rather than a 404.
                Assert.Equal(HttpStatusCode.BadRequest, send(admin, HttpMethod.Post, $"api/page/forms/{other}/management/forms", new { campaignId = spring }).status);
                Assert.Equal(HttpStatusCode.NotFound, send(admin, HttpMethod.Get, $"{management}/forms/{unknown}").status);
                // The form exists but the campaign does not, which answers 404.
                Assert.Equal(HttpStatusCode.NotFound, send(admin, HttpMethod.Put, $"{management}/forms/{id}/campaign/{unknown}").status);
                Assert.Equal(HttpStatusCode.BadRequest, send(admin, HttpMethod.Post, $"{management}/forms/{id}/contact", new { email = "not-an-address" }).status);

                // Managing forms is the administrators'; others get no forms, campaigns or new forms.
                Assert.Equal(HttpStatusCode.Forbidden, send(bob, HttpMethod.Get, $"{management}/forms").status);
                Assert.Equal(HttpStatusCode.Forbidden, send(bob, HttpMethod.Post, $"{management}/campaigns", new { name = "Bob's" }).status);
                // Creating a form as a non-administrator answers 401, while the list and campaign
                // calls above answer 403.
                Assert.Equal(HttpStatusCode.Unauthorized, send(bob, HttpMethod.Post, $"{management}/forms", new { }).status);
            }
        }

        /// <summary>
        /// The SMTP receiver stand-in on a free port of 127.0.0.1, in a folder of its own: the texts of the messages
        /// it took, in order, and their recipients.
        /// </summary>
        internal sealed class SmtpSink : IDisposable
        {
            /// <summary>
            /// The started receiver; its Folder is where the message files are written and where
            /// Dispose deletes.
            /// </summary>
            private readonly SmtpReceiver _receiver;

            /// <summary>
            /// Reserves a free loopback port, then starts the receiver on it with a new folder
            /// under the temp path. Start returns the receiver itself.
            /// </summary>
            public SmtpSink()
            {
                Port = SiteFixture.freePort();
                _receiver = new SmtpReceiver(Port, Path.Combine(Path.GetTempPath(), "welromex-sink-" + Guid.NewGuid().ToString("N"))).Start();
            }

            public int Port { get; }

            /// <summary>
            /// Read again from disk on every access. Files are ordered by their names parsed as
            /// integers, so "10" sorts after "9"; a name that is not an integer makes int.Parse
            /// throw.
            /// </summary>
            public List<string> Messages => Directory.GetFiles(_receiver.Folder, "*.eml")
                .OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f))).Select(File.ReadAllText).ToList();

            /// <summary>
            /// Takes every line that starts with "To: " in each message and splits it on commas.
            /// From each address it keeps the part inside angle brackets, or else the trimmed text;
            /// for example, "Name &lt;a@b&gt;" gives "a@b".
            /// </summary>
            public List<string> Recipients => Messages
                .SelectMany(m => m.Split(new[] { "\r\n" }, StringSplitOptions.None).Where(l => l.StartsWith("To: ")).SelectMany(l => l.Substring(4).Split(',')))
                .Select(a => a.Contains("<") ? a.Substring(a.IndexOf('<') + 1).TrimEnd('>', ' ') : a.Trim()).ToList();

            /// <summary>
            /// The receiver is stopped before its folder is deleted.
            /// </summary>
            public void Dispose()
            {
                _receiver.Dispose();
                Directory.Delete(_receiver.Folder, true);
            }
        }
    }
}
