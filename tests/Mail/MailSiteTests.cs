/*
 * Drives the running site over HTTP and SMTP to check its mail handling end to end. Messages go
 * into the site's SMTP port, and the test then polls three places: the stored .eml files, the site
 * log, and the folder where an SmtpReceiver writes whatever the site relays or sends as a
 * notification. Send wraps the administrator client, Mail sends one plain message, WaitFor polls
 * for up to 60 seconds, and Stored searches the site's message store by subject. Each instance
 * gets a random eight-character tag that keeps its subjects unique in the shared site, plus its
 * own temp folder, which Dispose deletes. Tests that change the site's SMTP or notification
 * configuration put it back in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using NodaTime;
using PriraTor.Libraries.Testing.Shared;
using Stubs.SmtpReceiver;
using WelroMex.Tests.Harness;
using WelroMex.Tests.Indexing;
using Xunit;

namespace WelroMex.Tests.Mail
{
    /// <summary>
    /// The site's own SMTP server with its rules and administration, notifications, the API document and
    /// request logging, through the running site. Outgoing mail goes to the SMTP receiver stand-in.
    /// </summary>
    [Collection("site")]
    public class MailSiteTests : IDisposable
    {
        private readonly SiteFixture _site;
        private readonly HttpClient _admin;
        /// <summary>
        /// The first eight hex digits of a fresh GUID. They are added to subjects so this
        /// instance's messages can be told apart from other tests' messages in the shared store,
        /// log and receiver folders.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// A per-instance folder where each SmtpReceiver started here writes the messages it gets.
        /// Dispose deletes it recursively if it was created.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "welromex-mail-" + Guid.NewGuid().ToString("N"));

        public MailSiteTests(SiteFixture site)
        {
            _site = site;
            // A client signed in as the administrator, used by every Send call and disposed in
            // Dispose.
            _admin = site.SignedIn(SiteFixture.Administrator);
        }

        public void Dispose()
        {
            _admin.Dispose();
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Sends a request as the administrator and blocks for the answer. A non-null body is
        /// serialized to JSON. The answer is parsed as JSON only when it starts with { or [ or is
        /// exactly true or false, so the notification test endpoint's bare boolean can be cast. Any
        /// other text, an empty answer included, comes back as a string token.
        /// </summary>
        private (HttpStatusCode Status, JToken Body) Send(HttpMethod method, string url, object body = null)
        {
            var request = new HttpRequestMessage(method, url) { Content = body == null ? null : new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json") };
            using (var response = _admin.SendAsync(request).GetAwaiter().GetResult())
            {
                var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return (response.StatusCode, text.StartsWith("{") || text.StartsWith("[") || text == "true" || text == "false" ? JToken.Parse(text) : text);
            }
        }

        /// <summary>
        /// Sends one unauthenticated message (credentials null) through the site's own SMTP port
        /// from a fixed sender. The body is "Body of " plus the subject, which the relay check
        /// looks for.
        /// </summary>
        private void Mail(string subject, string to, NetworkCredential credentials = null)
        {
            using (var client = new SmtpClient("127.0.0.1", _site.SmtpPort) { Credentials = credentials })
                client.Send("sender@example.org", to, subject, "Body of " + subject);
        }

        /// <summary>
        /// Calls find once before the first check and then every half second, returning the first
        /// non-null result. Callers write their conditions as cond ? "label" : null so that a false
        /// condition keeps the wait going. After 60 seconds it throws TimeoutException naming what
        /// was awaited.
        /// </summary>
        private static string WaitFor(Func<string> find, string what)
        {
            var until = DateTime.UtcNow.AddSeconds(60);
            for (var found = find(); DateTime.UtcNow < until; found = find(), Thread.Sleep(500))
                if (found != null)
                    return found;
            throw new TimeoutException("Waited in vain for " + what);
        }

        /// <summary>
        /// The stored content of the received message with this subject ({id:N}.eml), or null.
        /// </summary>
        private string Stored(string subject)
        {
            // A missing messages folder means nothing has been stored yet, so the answer is null
            // rather than an exception.
            var folder = Path.Combine(_site.SiteDirectory, "App_Data", "_internal", "SMTP", "messages");
            // Returns the first file whose raw text contains "Subject: " plus the subject. Its
            // name without the extension is the message id that the retry endpoint and the log
            // lines use.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.eml").FirstOrDefault(f => File.ReadAllText(f).Contains("Subject: " + subject)) : null;
        }

        [Fact, HappyPath]
        public void SmtpServerStoresReceivedMailAndItsRulesDeleteRelayOrHold()
        {
            // The receiver listens on the site's relay port, which the Relay rule forwards to, as
            // the next test asserts. It writes each message into _folder until it is disposed.
            using (new SmtpReceiver(_site.RelayPort, _folder).Start())
            {
                // Three messages, each aimed at one outcome in the test's name: deleted, relayed
                // and held.
                Mail("Buy spam " + _tag, "a@example.org");
                Mail("Invoice " + _tag, "clerk@relay.example");
                Mail("Hello " + _tag, "nobody@example.org");

                // Polls the receiver folder until the relayed message arrives. Its body shows the
                // content was passed through unchanged.
                var relayed = WaitFor(() => Directory.GetFiles(_folder).Select(File.ReadAllText).FirstOrDefault(m => m.Contains("Invoice " + _tag)), "the relayed message");
                Assert.Contains("Body of Invoice " + _tag, relayed);
                // Deletion is awaited on two signs at once: a "Removed" entry in the log and the
                // spam's .eml file gone from the store.
                WaitFor(() => _site.Log().Contains("Removed") && Stored("Buy spam " + _tag) == null ? "deleted" : null, "the spam to be deleted");
                // The held message stays in the store, and so does the relayed one, so relaying
                // leaves the stored copy in place.
                Assert.NotNull(Stored("Hello " + _tag));
                Assert.NotNull(Stored("Invoice " + _tag));
                // Exactly one tagged message reached the receiver, so neither the spam nor the
                // held message was forwarded.
                Assert.Single(Directory.GetFiles(_folder).Where(f => File.ReadAllText(f).Contains(_tag)));
            }
        }

        [Fact, HappyPath]
        public void SmtpAdministrationUpdatesRulesAndSettingsAndRetriesHeldMail()
        {
            // The site starts with three rules in this order. The delete rule is at index 0 and
            // the relay rule at index 1, pointing at the fixture's relay port.
            var rules = (JArray)Send(HttpMethod.Get, "api/administration/smtp/rules").Body;
            Assert.Equal(new[] { "Drop spam", "Relay", "Scans" }, rules.Select(r => (string)r["name"]));
            Assert.Equal("delete", (string)rules[0]["action"]["type"]);
            Assert.Equal(_site.RelayPort, (int)rules[1]["action"]["port"]);

            // A message no rule takes is held; once a rule takes it, a retry runs the rules again.
            Mail("Retry " + _tag, "nobody@example.org");
            // The stored file's name without .eml is the message id, in the 32-digit form.
            var id = Path.GetFileNameWithoutExtension(WaitFor(() => Stored("Retry " + _tag), "the stored message"));
            // Guid.Parse followed by string concatenation gives the hyphenated form that the log
            // line uses before the quoted processing result.
            WaitFor(() => _site.Log().Contains(Guid.Parse(id) + "\" processed: \"Hold\"") ? "held" : null, "the message to be held");
            // Rule 0 is changed in place to OR two conditions: the spam match, and subjects
            // starting with "retry ". The second condition is lowercase, while the subject begins
            // "Retry ".
            var rule = (JObject)rules[0];
            rule["operator"] = "OR";
            rule["conditions"] = JArray.FromObject(new[] { new { property = "Subject", constraint = "Contains", value = "spam" }, new { property = "Subject", constraint = "StartsWith", value = "retry " } });
            // The whole rule object, id included, is sent back under its own id.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Put, "api/administration/smtp/rules/" + rule["id"], rule).Status);
            // A fresh read shows the update kept both conditions in the order given.
            var updated = Send(HttpMethod.Get, "api/administration/smtp/rules").Body[0];
            Assert.Equal(new[] { "spam", "retry " }, updated["conditions"].Select(c => (string)c["value"]));
            // The next line checks the store at once, without WaitFor, so the retried message has
            // already been processed and deleted when the endpoint answers.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/administration/smtp/messages/{id}/retry").Status);
            Assert.Null(Stored("Retry " + _tag));
            // The changed rule is written to App_Data/settings.xml, not only kept in memory.
            Assert.Contains("retry ", File.ReadAllText(Path.Combine(_site.SiteDirectory, "App_Data", "settings.xml")));

            // An unknown rule id answers 404, while a retry id that is not a GUID answers 500.
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Put, "api/administration/smtp/rules/" + Guid.NewGuid(), rule).Status);
            Assert.Equal(HttpStatusCode.InternalServerError, Send(HttpMethod.Post, "api/administration/smtp/messages/not-a-message/retry").Status);

            // With authentication required, only a client with the credentials may send; then back to open.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Put, "api/administration/smtp/configuration", new { enabled = true, port = _site.SmtpPort, requireAuthentication = true, username = "mailer", password = "secret" }).Status);
            // The finally block reopens the server on the same port without authentication, even
            // if an assertion fails. Later tests in the shared site then keep sending
            // unauthenticated mail.
            try
            {
                // The refusal comes back from the SMTP exchange as an SmtpException whose message
                // carries the server's reply text.
                Assert.Contains("Authentication required", Assert.Throws<SmtpException>(() => Mail("Open " + _tag, "a@example.org")).Message);
                Mail("Signed " + _tag, "a@example.org", new NetworkCredential("mailer", "secret"));
                WaitFor(() => Stored("Signed " + _tag), "the authenticated message");
            }
            finally
            {
                Send(HttpMethod.Put, "api/administration/smtp/configuration", new { enabled = true, port = _site.SmtpPort });
            }

            // The administration screen's HTML refers to the rules API.
            using (var response = _admin.GetAsync("Admin/Smtp").GetAwaiter().GetResult())
                Assert.Contains("api/administration/smtp/rules", response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            // A signed-in user who is not an administrator gets 401 from the same API.
            using (var alice = _site.SignedIn("alice"))
            using (var response = alice.GetAsync("api/administration/smtp/rules").GetAwaiter().GetResult())
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact, HappyPath]
        public void IndexingRuleQueuesTheAttachmentsAndThePageManagerIsMailed()
        {
            // A fresh free port, separate from the relay port, for the receiver that gets the
            // site's notifications.
            var port = SiteFixture.freePort();
            using (new SmtpReceiver(port, _folder).Start())
            {
                // Points outgoing notifications at that receiver, without encryption.
                Send(HttpMethod.Post, "administration/notifications/smtp", new { smtpHostName = "127.0.0.1", smtpPort = port, smtpSecurity = "None", smtpFromAdddress = "site@example.org" });
                using (var client = new SmtpClient("127.0.0.1", _site.SmtpPort))
                using (var message = new MailMessage("scanner@example.org", "intake@example.org", "scan " + _tag, "Two pages"))
                {
                    // Two small text attachments. They later become two items in the page's queue.
                    message.Attachments.Add(new Attachment(new MemoryStream(Encoding.ASCII.GetBytes("first")), "one.txt"));
                    message.Attachments.Add(new Attachment(new MemoryStream(Encoding.ASCII.GetBytes("second")), "two.txt"));
                    client.Send(message);
                }

                // Without the page the action fails and the message is faulted; a retry once the page exists takes it.
                var id = Guid.Parse(Path.GetFileNameWithoutExtension(WaitFor(() => Stored("scan " + _tag), "the stored message")));
                // Waits for the failure entry in the log, which names the id in its hyphenated
                // form.
                WaitFor(() => _site.Log().Contains($"Processing message \"{id}\" failed") ? "faulted" : null, "the message to fault");
                // A fresh queue type id lets the count lookup below pick out exactly this page's
                // queue.
                var type = Guid.NewGuid();
                // The page "mail-intake" gets one default shared queue, plus a manager address
                // with notifications for added items turned on.
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/administration/indexing/page", new { id = "mail-intake", name = "Mail intake",
                    queues = new[] { new { type = "shared", id = type, name = "Inbox", @default = true } }, notifications = new { managerRemindersAddresses = "manager@example.org", enableAddedNotification = true } }).Status);
                // {id:N} gives the 32-digit form used in the stored file names.
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/administration/smtp/messages/{id:N}/retry").Status);
                // Checked without waiting, because the retry has processed the message by the time
                // it answers.
                Assert.Contains(id + "\" processed: \"Processed\"", _site.Log());
                // Polls the queue counts until the queue with this type id holds 2 items, one per
                // attachment. The ?. keeps the wait going while that queue is not yet listed.
                WaitFor(() => (int?)Send(HttpMethod.Get, "api/indexing/queues").Body["queues"].FirstOrDefault(q => (Guid)q["type"]["id"] == type)?["count"] == 2 ? "queued" : null, "two items in the page's queue");

                // The added-items notice goes to the page manager. Its subject is the page name
                // followed by the count of new items, here 2.
                var notice = WaitFor(() => Directory.GetFiles(_folder).Select(File.ReadAllText).FirstOrDefault(m => m.Contains("Subject: Mail intake")), "the page manager's notice");
                Assert.Contains("To: manager@example.org", notice);
                Assert.Contains("Subject: Mail intake: 2 new item(s)", notice);
            }
        }

        [Fact, HappyPath]
        public void NotificationSettingsAreSavedSmtpAndRemindersApart()
        {
            // The answer carries the saved SMTP part: the port as given and the password returned
            // as null.
            var smtp = Send(HttpMethod.Post, "administration/notifications/smtp", new { smtpHostName = "127.0.0.1", smtpPort = 2525, smtpSecurity = "None", smtpUsername = "notifier", smtpPassword = "pw", smtpFromAdddress = "site@example.org", emailUrl = "http://127.0.0.1/", reminderDays = new[] { "Friday" } }).Body;
            Assert.Equal(2525, (int)smtp["smtpPort"]);
            Assert.Equal(JTokenType.Null, smtp["smtpPassword"].Type);

            // The reminder endpoint keeps the SMTP host already saved and ignores the one in its
            // body, while it does store its own reminder days.
            var reminder = Send(HttpMethod.Post, "administration/notifications/reminder", new { smtpHostName = "ignored", checkPendingInterval = "30", checkRejectedInterval = "60", reminderDays = new[] { "Monday", "Thursday" }, reminderTime = "09:30" }).Body;
            Assert.Equal("127.0.0.1", (string)reminder["smtpHostName"]);
            Assert.Equal(new[] { "Monday", "Thursday" }, reminder["reminderDays"].Select(d => (string)d));

            // Both saves show up in one read of the whole settings.
            var settings = Send(HttpMethod.Get, "administration/notifications").Body;
            Assert.Equal("notifier", (string)settings["smtpUsername"]);
            Assert.Equal("09:30", (string)settings["reminderTime"]);
            Assert.Equal("30", (string)settings["checkPendingInterval"]);
            // The reminder time is written to settings.xml as a full hh:mm:ss time.
            Assert.Contains("<RemindTime>09:30:00</RemindTime>", File.ReadAllText(Path.Combine(_site.SiteDirectory, "App_Data", "settings.xml")));

            // The scheduler's reminder job runs at the start, its notification job 40 s later.
            Assert.Contains("Indexing reminder dispatcher finished executing", _site.Log());
            WaitFor(() => _site.Log().Contains("Invoking indexing notifications") ? "run" : null, "the notification job");
        }

        [Fact, HappyPath]
        public void ReminderMailCountsTheItemsWaitingLongerThanThePageAllows()
        {
            // The reminder job plans its next run once, at the site's start: a second site, set to remind every day
            // (a misspelt day is dropped) at a local time shortly after it has started.
            var port = SiteFixture.freePort();
            // Local time 90 seconds ahead. The site start, the page, both uploads and the backdate
            // must all finish before it, which the assertion after the backdate checks.
            var remindAt = DateTime.Now.AddSeconds(90);
            using (var site = new SiteFixture(s =>
            {
                s.NotificationSettings.SmtpPort = port.ToString();
                s.NotificationSettings.SmtpFromAdddress = "site@example.org";
                // All seven weekday names, so the reminder falls due whatever day the test runs.
                s.NotificationSettings.RemindDays = Enum.GetNames(typeof(DayOfWeek)).Append("Funday").ToArray();
                // Only the time of day of remindAt is kept, as a NodaTime LocalTime.
                s.NotificationSettings.RemindTime = LocalDateTime.FromDateTime(remindAt).TimeOfDay;
                s.NotificationSettings.TemplateDirectory = "~/App_Data/Templates";
            }))
            using (var admin = site.SignedIn(SiteFixture.Administrator))
            using (new SmtpReceiver(port, _folder).Start())
            {
                // The template directory is read back as configured, still in its ~/ form.
                using (var settings = admin.GetAsync("administration/notifications").GetAwaiter().GetResult())
                    Assert.Equal("~/App_Data/Templates", (string)JObject.Parse(settings.Content.ReadAsStringAsync().GetAwaiter().GetResult())["templateDirectory"]);
                // userRemindersDays 2 sets the age past which an item counts in the manager's
                // reminder.
                using (var page = admin.PostAsync("api/administration/indexing/page", IndexingSiteTests.json(new { id = "late", name = "Late", queues = new[] { new { type = "shared", name = "Inbox", @default = true } },
                    notifications = new { managerRemindersAddresses = "manager@example.org", userRemindersDays = 2 } })).GetAwaiter().GetResult())
                    Assert.Equal(HttpStatusCode.OK, page.StatusCode);
                // The old upload's answer carries the item id used for the backdate.
                var old = IndexingSiteTests.uploadTo(admin, "{\"pageId\":\"late\"}", "old.txt", "old").GetAwaiter().GetResult();
                IndexingSiteTests.uploadTo(admin, "{\"pageId\":\"late\"}", "new.txt", "new").GetAwaiter().GetResult();

                // Items are added now: the old one is moved three days back in the read model, once it is active there.
                using (var read = new SqliteConnection("Data Source=" + Path.Combine(site.SiteDirectory, "App_Data", "_internal", "indexing", "read-320.db3")))
                {
                    read.Open();
                    var backdate = read.CreateCommand();
                    // Added holds ticks, so subtracting TimeSpan.FromDays(3).Ticks, which is
                    // 2,592,000,000,000, makes the item three days old, past the page's two. The
                    // Status = 1 condition leaves the row alone until the item is active, so
                    // ExecuteNonQuery returns 0 until then and WaitFor stops at the first 1.
                    backdate.CommandText = "UPDATE Items SET Added = Added - @ticks WHERE Id = @id AND Status = 1";
                    backdate.Parameters.AddWithValue("@ticks", TimeSpan.FromDays(3).Ticks);
                    // The id is compared as upper-case hyphenated text, so the GUID is formatted
                    // to match.
                    backdate.Parameters.AddWithValue("@id", ((Guid)old["id"]).ToString().ToUpperInvariant());
                    WaitFor(() => backdate.ExecuteNonQuery() == 1 ? "moved" : null, "the old item in the read model");
                }
                // If setup ran past the reminder time, the reminder may already have gone out
                // without the backdated item. The test therefore stops here instead of waiting for
                // a wrong count.
                Assert.True(DateTime.Now < remindAt, "The reminder time passed before the items were in place");
                // Sleeps until the reminder time, then WaitFor allows up to 60 seconds more for
                // the mail.
                Thread.Sleep(remindAt - DateTime.Now);

                var reminder = WaitFor(() => Directory.GetFiles(_folder).Select(File.ReadAllText).FirstOrDefault(m => m.Contains("Subject: Late")), "the reminder");
                Assert.Contains("To: manager@example.org", reminder);
                // Only the backdated item counts, because the new one is younger than two days.
                Assert.Contains("Subject: Late: 1 item(s) waiting more than 2 day(s)", reminder);
            }
        }

        [Fact, HappyPath]
        public void TestNotificationArrivesAtTheMailServerItNames()
        {
            var port = SiteFixture.freePort();
            // The current notification settings are kept so they can be compared afterwards and
            // posted back in the finally block.
            var saved = Send(HttpMethod.Get, "administration/notifications").Body;
            using (new SmtpReceiver(port, _folder).Start())
            {
                // The settings for the test send, naming the receiver's port.
                var settings = new { smtpHostName = "127.0.0.1", smtpPort = port, smtpSecurity = "None", smtpFromAdddress = "site@example.org", testEmailAddress = $"admin-{_tag}@example.org", reminderTime = "09:00" };
                // The test endpoint answers a bare true or false, which Send parses as JSON.
                Assert.Equal(true, (bool)Send(HttpMethod.Post, "administration/notifications/test", settings).Body);
                // Single works because the folder belongs to this instance and the receiver has
                // had exactly one message.
                var message = File.ReadAllText(Directory.GetFiles(_folder).Single());
                Assert.Contains($"To: admin-{_tag}@example.org", message);
                Assert.Contains("Subject: Test Email", message);

                // A mistake in the address is answered false, and nothing is sent.
                Assert.Equal(false, (bool)Send(HttpMethod.Post, "administration/notifications/test", new { settings.smtpHostName, settings.smtpPort, settings.smtpFromAdddress, testEmailAddress = "", settings.reminderTime }).Body);
                // Still one file, so the empty address sent nothing.
                Assert.Single(Directory.GetFiles(_folder));
            }
            // The test's settings are not kept.
            Assert.Equal(saved.ToString(), Send(HttpMethod.Get, "administration/notifications").Body.ToString());

            // A test against another host gets no saved password: the site's own server, which asks for it, refuses the test.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Put, "api/administration/smtp/configuration", new { enabled = true, port = _site.SmtpPort, requireAuthentication = true, username = "mailer", password = "secret" }).Status);
            try
            {
                Send(HttpMethod.Post, "administration/notifications/smtp", new { smtpHostName = "localhost", smtpPort = _site.SmtpPort, smtpSecurity = "None", smtpUsername = "mailer", smtpPassword = "secret", smtpFromAdddress = "site@example.org" });
                Assert.Equal(false, (bool)Send(HttpMethod.Post, "administration/notifications/test", new { smtpHostName = "127.0.0.1", smtpPort = _site.SmtpPort, smtpSecurity = "None", smtpUsername = "mailer", smtpFromAdddress = "site@example.org", testEmailAddress = $"admin-{_tag}@example.org", reminderTime = "09:00" }).Body);
            }
            finally
            {
                // Reopens the SMTP server without authentication and posts back the notification
                // settings exactly as they were read at the start.
                Send(HttpMethod.Put, "api/administration/smtp/configuration", new { enabled = true, port = _site.SmtpPort });
                Send(HttpMethod.Post, "administration/notifications/smtp", saved);
            }
        }

        [Fact, HappyPath]
        public void SwaggerDocumentHoldsTheRoutesWithTheFiltersApplied()
        {
            JObject document;
            // The API document is read as JSON from the v1 docs route.
            using (var response = _site.Client.GetAsync("swagger/docs/v1").GetAwaiter().GetResult())
                document = JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            // Each route is listed under paths and keyed by its lower-case HTTP verb.
            var paths = (JObject)document["paths"];
            Assert.NotNull(paths["/api/administration/smtp/rules"]["get"]);
            Assert.NotNull(paths["/administration/notifications/test"]["post"]);
            Assert.NotNull(paths["/api/administration/payment/instances/{instanceId}/enabled"]["delete"]);
            // An API-key security definition named Key is declared.
            Assert.Equal("apiKey", (string)document["securityDefinitions"]["Key"]["type"]);
            Assert.Equal("Lists all configured instances as summaries.", (string)paths["/api/administration/payment/instances"]["get"]["summary"]);
            // UpdateFileResponseType and MultiPart filters.
            Assert.Equal("file", (string)paths["/api/indexing/items/{itemId}/thumbnail"]["get"]["responses"]["200"]["schema"]["type"]);
            // The upload route is declared as multipart form data with a file parameter in
            // formData.
            var upload = paths["/api/indexing/upload"]["post"];
            Assert.Equal(new[] { "multipart/form-data" }, upload["consumes"].Select(c => (string)c));
            Assert.Contains(upload["parameters"], p => (string)p["in"] == "formData" && (string)p["type"] == "file");
            // Polymorphism filters: the rule action is a base with a discriminator, each kind refers to it.
            var definitions = document["definitions"];
            // The action base type has a discriminator, and RelayAction's first allOf entry refers
            // to that base.
            Assert.NotNull(definitions["WelroMex.API.Administration.SMTP.Models.Action"]["discriminator"]);
            Assert.Equal("#/definitions/WelroMex.API.Administration.SMTP.Models.Action", (string)definitions["WelroMex.API.Administration.SMTP.Models.Actions.RelayAction"]["allOf"][0]["$ref"]);

            // The UI page is HTML and loads the v1 document through a relative path.
            using (var response = _site.Client.GetAsync("swagger/ui/index").GetAwaiter().GetResult())
            {
                Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
                Assert.Contains("../docs/v1", response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
            // Only v1 is served; v2 answers 404.
            using (var response = _site.Client.GetAsync("swagger/docs/v2").GetAwaiter().GetResult())
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }

        [Fact, HappyPath]
        public void EachWebApiRequestIsLoggedWithItsAnswer()
        {
            // The tag in the query string makes this request's log line unique.
            Send(HttpMethod.Get, "api/administration/smtp/rules?tag=" + _tag);
            var unknown = Guid.NewGuid();
            // A PUT to an unknown rule id answers 404, and that answer is logged too.
            Send(HttpMethod.Put, "api/administration/smtp/rules/" + unknown, new { name = "x", action = new { type = "delete" } });

            // Each log line quotes the full URL, starting with BaseAddress, then gives the status
            // code and the elapsed time, whose value is not checked.
            var log = _site.Log();
            Assert.Contains($"GET \"{_site.BaseAddress}api/administration/smtp/rules?tag={_tag}\" answered 200 in ", log);
            Assert.Contains($"PUT \"{_site.BaseAddress}api/administration/smtp/rules/{unknown}\" answered 404 in ", log);
        }
    }
}
