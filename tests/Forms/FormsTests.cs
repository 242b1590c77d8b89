/*
 * Drives the forms screens end to end over HTTP against a shared running site, checking what each
 * step renders, redirects to or writes to disk. The helpers make up a fixed order of calls: an
 * administrator posts a page definition built by page, the user opens the form to get a session
 * id, uploads files, and then posts a save, submit or cancel action carrying that session. A saved
 * form is resumed through the token shown on its saved page, and resuming issues a new session.
 * quota writes licence pools straight into the site's throughput database, which all tests in the
 * collection share.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using PriraTor.Libraries.Testing.Shared;
using Stubs.IntegrationServices;
using WelroMex.Tests.Harness;
using WelroMex.Tests.Integrations;
using Xunit;

namespace WelroMex.Tests.Forms
{
    /// <summary>
    /// Filling a form on the forms screens (DFA): attachments, signature, saving and resuming, templates,
    /// submitting with the page's outputs, and the payment steps of a submission. Submissions need quota,
    /// which a licence grants: the tests put a pool into the site's forms throughput database.
    /// </summary>
    [Collection("site")]
    public class FormsTests
    {
        /// <summary>
        /// A PNG data URL that is posted as the value of the mandatory signature field; the
        /// submitted output is then expected to hold a signature.png.
        /// </summary>
        private const string Png = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC";
        /// <summary>
        /// The site that every test in the "site" collection shares, giving signed-in clients, an
        /// anonymous client and the site's folder on disk.
        /// </summary>
        private readonly SiteFixture _site;

        public FormsTests(SiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// Appends the first eight of the Guid's 32 hex digits, so "claims" becomes something like
        /// "claims3f2a9c1b". Each run then gets its own page ids and output folders on the shared
        /// site.
        /// </summary>
        private static string unique(string name) => name + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Blocks on the send and returns only the status code, disposing the response and its
        /// body. JObject.FromObject accepts both the anonymous page objects and the JObjects the
        /// tests edit. The method defaults to POST, and the tests pass PUT to update an existing
        /// page.
        /// </summary>
        private static HttpStatusCode post(HttpClient client, string url, object json, HttpMethod method = null)
        {
            using (var response = client.SendAsync(new HttpRequestMessage(method ?? HttpMethod.Post, url) { Content = new StringContent(JObject.FromObject(json).ToString(), Encoding.UTF8, "application/json") }).GetAwaiter().GetResult())
                return response.StatusCode;
        }

        /// <summary>
        /// A forms page with a mandatory name, an amount, receipts and a signature, delivered to a folder.
        /// </summary>
        private static object page(string id, string output, object payments = null, object[] fields = null) => new
        {
            id, name = id,
            fields = fields ?? new object[]
            {
                new { type = "custom", id = "FullName", name = "Full name", mandatory = true },
                new { type = "custom", id = "Amount", name = "Amount", mandatory = false },
                new { type = "upload", id = "Receipts", name = "Receipts", maximumFiles = 3, multiple = true },
                new { type = "signature", id = "Sign", name = "Signature", mandatory = true }
            },
            output = new
            {
                artefacts = new object[] { new { typeId = "PriraTor.ArtefactGenerator.Pdf", appendAttachments = true } },
                destinations = new object[] { new { typeId = "PriraTor.OutputConfiguration.Filesystem", outputDirectory = output, items = new object[] { new { typeId = "PriraTor.OutputItem.Metadata", info = true }, new { typeId = "PriraTor.OutputItem.Artefact", attachments = true } } } }
            },
            payments,
            sharing = new { links = new object[0] },
            permissions = new { requiresAuthentication = true, users = new object[0], managers = new object[0] },
            sessions = new { enableSaving = true }
        };

        /// <summary>
        /// Inserting a row adds a pool with quota 100 and none used, so submissions are accepted.
        /// Passing false moves the expiry of every pool row into the past, so no pool is left to
        /// draw on until quota(true) inserts a fresh one. Because the database is shared, this
        /// affects every test on the site.
        /// </summary>
        private void quota(bool available)
        {
            // The database sits under the site's App_Data internal forms folder, so the test
            // writes to the same file the site reads.
            using (var database = new SqliteConnection($"Data Source={Path.Combine(_site.SiteDirectory, "App_Data", "_internal", "Forms", "throughput.db3")}"))
            {
                database.Open();
                var command = database.CreateCommand();
                // The same generated id fills both the Id and the License columns of the new pool.
                command.CommandText = available
                    ? "INSERT INTO Pools (Id, License, Expiry, Quota, Used) VALUES (@id, @id, '2099-12-31', 100, 0)"
                    : "UPDATE Pools SET Expiry = '2000-01-01'";
                command.Parameters.AddWithValue("@id", Guid.NewGuid().ToString());
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Opens the form and answers its page and the session the page holds.
        /// </summary>
        private static async Task<(string html, string session)> open(HttpClient client, string url)
        {
            // GetStringAsync throws on a non-success status, so a form that fails to render stops
            // the test here.
            var html = await client.GetStringAsync(url);
            // Pulls the session id out of the page's hidden ewa.sessionId input. If that input is
            // missing, the match fails and the session comes back empty.
            return (html, Regex.Match(html, "name=\"ewa.sessionId\" value=\"([^\"]+)\"").Groups[1].Value);
        }

        private static async Task<string> upload(HttpClient client, string session, string name, string content)
        {
            // Sends the content as a multipart part named "file" with the given file name. The
            // uploadedId it returns is the attachment id that later goes into the Receipts JSON
            // array, DownloadFile and DeleteFile.
            var form = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(content)), "file", name } };
            using (var response = await client.PostAsync($"DFA/UploadFile?sessionId={session}", form))
                return (string)JObject.Parse(await response.Content.ReadAsStringAsync())["uploadedId"];
        }

        /// <summary>
        /// Posts the form's action; answers the status and where the site sends the browser.
        /// </summary>
        private static async Task<(HttpStatusCode status, string location)> act(HttpClient client, string pageId, string session, string action, params (string, string)[] values)
        {
            // Puts the session id and the action after the field values, then URL-encodes the lot
            // as the form post the page would send.
            var fields = values.Concat(new[] { ("ewa.sessionId", session), ("ewa.action", action) }).Select(v => new System.Collections.Generic.KeyValuePair<string, string>(v.Item1, v.Item2));
            using (var response = await client.PostAsync($"DFA/Submit/{pageId}", new FormUrlEncodedContent(fields)))
                return (response.StatusCode, response.Headers.Location?.OriginalString);
        }

        /// <summary>
        /// Follows a single form from upload through save, resume and submit, then checks the files
        /// written to the output folder and who may read them.
        /// </summary>
        [Fact, HappyPath]
        public async Task AFormIsFilledSavedResumedAndSubmittedToItsOutputFolder()
        {
            var id = unique("claims");
            // A pool is inserted first because a submission without quota is refused.
            quota(true);
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
                Assert.Equal(HttpStatusCode.OK, post(admin, "api/administration/forms/page", page(id, "~/App_Data/forms-output/" + id)));

            using (var alice = _site.SignedIn("alice"))
            {
                // The form is generated for a signed-in user, and the session it carries scopes
                // the uploads that follow.
                var (form, session) = await open(alice, $"DFA/Generate/{id}");
                // The signature renders as a canvas with a required hidden input, and the canvas
                // is what fills that input.
                Assert.Contains("<canvas data-signature=\"Sign\"", form);
                Assert.Contains("<input type=\"hidden\" name=\"Sign\" data-required=\"required\" />", form);
                var first = await upload(alice, session, "receipt-1.txt", "first receipt");
                var second = await upload(alice, session, "receipt-2.txt", "second receipt");
                // Downloading through the same session returns the first file's original text.
                Assert.Equal("first receipt", await alice.GetStringAsync($"DFA/DownloadFile?sessionId={session}&attachmentId={first}"));

                // Saving does not check mandatory fields against output. Receipts is posted as a
                // JSON array of the uploaded attachment ids.
                var saved = await act(alice, id, session, "save", ("FullName", "Ann Smith"), ("Amount", "12.50"), ("Receipts", $"[\"{first}\",\"{second}\"]"), ("Sign", Png));
                // The save redirects to the saved page, which carries the saved form's id.
                Assert.StartsWith($"/DFA/Saved/{id}?savedId=", saved.location);
                // The saved page shows the resume token as upper-case letters and digits.
                var token = Regex.Match(await alice.GetStringAsync(saved.location), "token=([A-Z0-9]+)").Groups[1].Value;

                // Opening the form with the token restores the saved values and hands out a new
                // session, which the submit below has to use.
                var (resumed, next) = await open(alice, $"DFA/Generate/{id}?token={token}");
                Assert.Contains("value=\"Ann Smith\"", resumed);
                // The resumed form still links the uploaded files by their names.
                Assert.Contains(">receipt-2.txt</a>", resumed);

                // The Receipts value is read back from the resumed page's hidden input, where the
                // JSON quotes are HTML-escaped, so &quot; is turned back into quotes. Sign is not
                // posted again, yet the expected files include signature.png, so the saved
                // signature carries over into the submission.
                var submitted = await act(alice, id, next, "submit", ("FullName", "Ann Smith"), ("Amount", "13.75"), ("Receipts", Regex.Match(resumed, "name=\"Receipts\" value=\"([^\"]+)\"").Groups[1].Value.Replace("&quot;", "\"")));
                // The submission id is whatever follows submissionId= in the redirect. The ?? ""
                // turns a missing Location header into a failed match instead of a null argument.
                var submission = Regex.Match(submitted.location ?? "", "submissionId=(.+)$").Groups[1].Value;
                Assert.Contains("has been submitted", await alice.GetStringAsync(submitted.location));

                // Each submission gets its own folder, named by the submission id, inside the
                // page's output directory.
                var folder = Path.Combine(_site.SiteDirectory, "App_Data", "forms-output", id, submission);
                // The folder holds the PDF, the info and metadata items, both attachments and the
                // signature. The names are sorted so the comparison does not depend on the order
                // the file system lists them in.
                Assert.Equal(new[] { "form.pdf", "info.xml", "metadata.xml", "receipt-1.txt", "receipt-2.txt", "signature.png" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
                var metadata = File.ReadAllText(Path.Combine(folder, "metadata.xml"));
                Assert.Contains(">Ann Smith</FullName>", metadata);
                // The metadata holds the amount posted on submit, 13.75, not the 12.50 that was
                // saved, so the last posted values win.
                Assert.Contains(">13.75</Amount>", metadata);
                // "%PDF" is the leading signature of every PDF file, which shows the download is a
                // real PDF rather than an error page.
                using (var pdf = await alice.GetAsync($"DFA/DownloadForm/{id}?submissionId={submission}"))
                    Assert.StartsWith("%PDF", Encoding.ASCII.GetString(await pdf.Content.ReadAsByteArrayAsync()));

                // Only those who may view the page see the submission or download its form.
                Assert.Equal(HttpStatusCode.InternalServerError, (await _site.Client.GetAsync(submitted.location)).StatusCode);
                // The anonymous client gets a server error both for the submission page and for
                // the form download.
                Assert.Equal(HttpStatusCode.InternalServerError, (await _site.Client.GetAsync($"DFA/DownloadForm/{id}?submissionId={submission}")).StatusCode);
            }
        }

        /// <summary>
        /// Creates a template for a page, fills it through the form's editing mode, and then reads
        /// the page, its links and templates back through the page API before deleting the
        /// template.
        /// </summary>
        [Fact, HappyPath]
        public async Task ATemplateEditedOnTheFormKeepsItsValues()
        {
            var id = unique("letters");
            // Builds the page as a JObject so that its sharing links can be replaced before it is
            // posted.
            var json = JObject.FromObject(page(id, "~/App_Data/forms-output/" + id));
            // @public escapes the C# keyword so that the JSON property comes out named "public".
            json["sharing"]["links"] = JArray.FromObject(new[] { new { id = Guid.NewGuid(), name = "Shared letters", enabled = true, @public = true } });
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
                Assert.Equal(HttpStatusCode.OK, post(admin, "api/administration/forms/page", json));

            using (var alice = _site.SignedIn("alice"))
            {
                // The template is created with only a name, and the response carries the id it was
                // given.
                using (var created = await alice.PostAsync($"api/page/forms/{id}/templates", new StringContent("{\"name\":\"Usual\"}", Encoding.UTF8, "application/json")))
                {
                    var template = (string)JObject.Parse(await created.Content.ReadAsStringAsync())["id"];
                    // The editing query opens the form on the template, and the page carries the
                    // template's id in a hidden field.
                    var (editing, session) = await open(alice, $"DFA/Generate/{id}?editing={template}");
                    Assert.Contains($"name=\"ewa.templateId\" value=\"{template}\"", editing);
                    // Posting ewa.templateId with a save stores the values into the template.
                    // Reopening the template below shows that the name was kept.
                    await act(alice, id, session, "save", ("ewa.templateId", template), ("FullName", "Usual Name"), ("Receipts", "[]"));
                    Assert.Contains("value=\"Usual Name\"", (await open(alice, $"DFA/Generate/{id}?editing={template}")).html);

                    // The page API reports the page's name, which page() sets equal to its id.
                    Assert.Equal(id, (string)JObject.Parse(await alice.GetStringAsync($"api/page/forms/{id}"))["name"]);
                    Assert.Equal("Shared letters", (string)JArray.Parse(await alice.GetStringAsync($"api/page/forms/{id}/links")).Single()["name"]);
                    Assert.Equal("Usual", (string)JArray.Parse(await alice.GetStringAsync($"api/page/forms/{id}/templates")).Single()["name"]);
                    // Deleting the template needs the page id as well and answers 204 No Content,
                    // after which the list is empty.
                    Assert.Equal(HttpStatusCode.NoContent, (await alice.DeleteAsync($"api/page/forms/templates/{template}?pageId={id}")).StatusCode);
                    Assert.Equal("[]", await alice.GetStringAsync($"api/page/forms/{id}/templates"));
                }
            }
        }

        /// <summary>
        /// Creates a template through the account API instead of the page API, and checks that the
        /// page lists it and that the form opens on it.
        /// </summary>
        [Fact, HappyPath]
        public async Task ATemplateMadeThroughTheAccountIsListedAndOpensOnTheForm()
        {
            var id = unique("account");
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
                Assert.Equal(HttpStatusCode.OK, post(admin, "api/administration/forms/page", page(id, "~/App_Data/forms-output/" + id)));

            using (var alice = _site.SignedIn("alice"))
            using (var created = await alice.PostAsync("api/account/templates", new StringContent(JObject.FromObject(new { pageId = id, name = "Mine" }).ToString(), Encoding.UTF8, "application/json")))
            {
                var template = (string)JObject.Parse(await created.Content.ReadAsStringAsync())["id"];
                // The page's template list holds exactly the one template, with the id that the
                // account API returned.
                Assert.Equal(template, (string)JArray.Parse(await alice.GetStringAsync($"api/page/forms/{id}/templates")).Single()["id"]);
                Assert.Contains($"name=\"ewa.templateId\" value=\"{template}\"", (await open(alice, $"DFA/Generate/{id}?editing={template}")).html);
            }
        }

        /// <summary>
        /// Posts pages whose only field is a find field or a browse field. It checks that the find
        /// field renders, and that the browse field is read back in find form.
        /// </summary>
        [Fact, HappyPath]
        public async Task AFormsPageWithAFindFieldOpens()
        {
            var id = unique("find");
            // A find field with search and browse actions on the "records" integration, keyed by
            // Reference and shown by Title.
            var find = new { type = "integration-find", id = "Doc", name = "Document", integrationId = "records", search = new { enabled = true, actionId = "records", settings = new object[0] },
                browse = new { enabled = true, actionId = "folders", settings = new object[0] }, value = new { type = "simple", simple = new { keyProperty = "Reference", nameProperty = "Title" } } };
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
                Assert.Equal(HttpStatusCode.OK, post(admin, "api/administration/forms/page", page(id, "~/App_Data/forms-output/" + id, fields: new object[] { find })));

            // Before anything is chosen, the field renders as a hidden input holding HTML-encoded
            // JSON with a null display and a null value.
            using (var alice = _site.SignedIn("alice"))
                Assert.Contains("<input type=\"hidden\" name=\"Doc\" value=\"{&quot;display&quot;:null,&quot;value&quot;:null}\" />", (await open(alice, $"DFA/Generate/{id}")).html);

            // A browse field keeps its integration and action, and is read back as a find field.
            var browsed = unique("browse");
            // The browse field names its action inside an integration object, whereas a find field
            // uses a browse object.
            var browse = new { type = "integration-browse", id = "Doc", name = "Document", integrationId = "records", integration = new { actionId = "folders", defaultContainer = "root", settings = new object[0] } };
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                Assert.Equal(HttpStatusCode.OK, post(admin, "api/administration/forms/page", page(browsed, "~/App_Data/forms-output/" + browsed, fields: new object[] { browse })));
                // The stored page has exactly one field, which is read back from the
                // administration API.
                var field = JObject.Parse(await admin.GetStringAsync($"api/administration/forms/page/{browsed}"))["fields"].Single();
                // The stored field has type integration-find, keeps the integration id, and moves
                // the action into browse.actionId.
                Assert.Equal(("integration-find", "records", "folders"), ((string)field["type"], (string)field["integrationId"], (string)field["browse"]["actionId"]));
            }
        }

        [Fact, HappyPath]
        public async Task AnIntegrationLookupFieldOffersItsValuesAndKeepsTheChosenEntry()
        {
            var id = unique("lookup");
            quota(true);
            using (var eis = new IntegrationServicesStandIn(SiteFixture.freePort(), Path.Combine(_site.SiteDirectory, id), "key-" + id))
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            {
                eis.Users["clerk"] = "secret";
                eis.Start();
                IntegrationsSiteTests.store(eis, "key-" + id, "L-" + id, "Inbox", "Invoice-1", "R-1");
                Assert.Equal(HttpStatusCode.OK, post(admin, "administration/integrations/settings", new { endpoint = eis.BaseUrl.AbsoluteUri, serviceApiKey = "key-" + id }));
                var settings = new[] { new { id = "Library", value = "L-" + id }, new { id = "Username", value = "clerk" }, new { id = "Password", value = "secret" } };
                using (var created = await admin.PostAsync("administration/integrations/settings/instance", new StringContent(JObject.FromObject(new { id = "records", name = id, connectionSettings = settings }).ToString(), Encoding.UTF8, "application/json")))
                {
                    // The id of the connection instance that was created, which the lookup field
                    // names in its integration settings.
                    var instanceId = (string)JObject.Parse(await created.Content.ReadAsStringAsync())["id"];
                    // A dropdown lookup that asks the instance's values action for the Reference
                    // property.
                    var lookup = new { type = "integration-lookup", id = "Ref", name = "Reference", integration = new { instanceId, actionId = "values", settings = new[] { new { id = "Property", value = "Reference" } } }, display = new { type = "dropdown" } };
                    Assert.Equal(HttpStatusCode.OK, post(admin, "api/administration/forms/page", page(id, "~/App_Data/forms-output/" + id, fields: new object[] { lookup })));
                }

                var (form, session) = await open(alice, $"DFA/Generate/{id}");
                // The dropdown must render as a required select whose data-lookup attribute
                // carries the URL the values are fetched from. On failure, the form's HTML is
                // shown as the assertion message.
                var select = Regex.Match(form, "<select id=\"Ref\" name=\"Ref\" data-lookup=\"([^\"]+)\"[^>]* required=\"required\">");
                Assert.True(select.Success, form);
                // The page's script asks the fields API for the values and posts the chosen one as {"key","value"}.
                using (var offered = await alice.PostAsync(select.Groups[1].Value, new StringContent("{\"fields\":{}}", Encoding.UTF8, "application/json")))
                    Assert.Equal("R-1", (string)JObject.Parse(await offered.Content.ReadAsStringAsync())["values"].Single()["key"]);
                // The chosen entry is posted as a JSON object with key and value, the form the
                // page's script sends.
                var entry = "{\"key\":\"R-1\",\"value\":\"R-1\"}";
                var saved = await act(alice, id, session, "save", ("Ref", entry));
                // The saved page's token is used to resume the form.
                var token = Regex.Match(await alice.GetStringAsync(saved.location), "token=([A-Z0-9]+)").Groups[1].Value;

                var (resumed, next) = await open(alice, $"DFA/Generate/{id}?token={token}");
                // The resumed dropdown marks the kept entry as selected. Its value attribute is
                // HTML-encoded JSON, so it is decoded before it is compared with what was posted.
                var kept = WebUtility.HtmlDecode(Regex.Match(resumed, "<option value=\"([^\"]+)\" selected>R-1</option>").Groups[1].Value);
                Assert.Equal(entry, kept);
                // Submits the decoded entry using the new session from the resume.
                var submitted = await act(alice, id, next, "submit", ("Ref", kept));
                var folder = Path.Combine(_site.SiteDirectory, "App_Data", "forms-output", id, Regex.Match(submitted.location ?? "", "submissionId=(.+)$").Groups[1].Value);
                // The metadata writes the chosen entry as R-1 in the Ref element.
                Assert.Contains(">R-1</Ref>", File.ReadAllText(Path.Combine(folder, "metadata.xml")));
            }
        }

        /// <summary>
        /// Sends a submission to an email destination caught by a local SMTP sink, then checks that
        /// a dispatch destination is stored and read back with its page.
        /// </summary>
        [Fact, HappyPath]
        public async Task AnEmailOutputMailsTheSubmissionsFilesToItsAddress()
        {
            var id = unique("mailed");
            quota(true);
            // The output directory is null because the folder destination is replaced by an email
            // destination.
            var json = JObject.FromObject(page(id, null));
            // The subject is a template that uses the FullName field, and only the metadata item
            // is mailed.
            json["output"]["destinations"] = JArray.FromObject(new[] { new { typeId = "PriraTor.OutputConfiguration.Email", toAddress = "clerk@example.org", fromAddress = "forms@example.org",
                subject = "Claim of {{fields[\"FullName\"]}}", items = new[] { new { typeId = "PriraTor.OutputItem.Metadata" } } } });
            // The sink takes mail on a local port and keeps the recipients and raw messages it
            // received.
            using (var mail = new ManagementSiteTests.SmtpSink())
            {
                using (var admin = _site.SignedIn(SiteFixture.Administrator))
                {
                    // Points the site's SMTP settings at the sink with no transport security, so
                    // the mail reaches the test.
                    Assert.Equal(HttpStatusCode.OK, post(admin, "administration/notifications/smtp", new { smtpHostName = "127.0.0.1", smtpPort = mail.Port, smtpSecurity = "None", smtpFromAdddress = "site@example.org" }));
                    Assert.Equal(HttpStatusCode.OK, post(admin, "api/administration/forms/page", json));
                }

                using (var alice = _site.SignedIn("alice"))
                {
                    // Opens the form and submits it at once with the new session, giving a name
                    // and an empty receipt list.
                    var submitted = await act(alice, id, (await open(alice, $"DFA/Generate/{id}")).session, "submit", ("FullName", "Cy Young"), ("Receipts", "[]"));
                    Assert.Contains("has been submitted", await alice.GetStringAsync(submitted.location));
                }

                // Exactly one recipient is expected, the destination's to-address.
                Assert.Equal(new[] { "clerk@example.org" }, mail.Recipients);
                // The subject template was rendered with the submitted name.
                Assert.Contains("Subject: Claim of Cy Young", mail.Messages.Single());
                Assert.Contains("metadata.xml", mail.Messages.Single());
            }

            // A dispatch destination's items are read with the page.
            var dispatched = JObject.FromObject(page(unique("dispatch"), null));
            // The dispatch destination points at the mailed page and carries a metadata item.
            dispatched["output"]["destinations"] = JArray.FromObject(new[] { new { typeId = "PriraTor.OutputConfiguration.Dispatch", pageId = id, items = new[] { new { typeId = "PriraTor.OutputItem.Metadata" } } } });
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                Assert.Equal(HttpStatusCode.OK, post(admin, "api/administration/forms/page", dispatched));
                // The stored page keeps the dispatch destination's type when it is read back.
                Assert.Equal("PriraTor.OutputConfiguration.Dispatch", (string)JObject.Parse(await admin.GetStringAsync($"api/administration/forms/page/{dispatched["id"]}"))["output"]["destinations"].Single()["typeId"]);
            }
        }

        /// <summary>
        /// Stores the page's save, token-error and success messages, then checks that each screen
        /// and the messages API render them. It also covers listing saved forms and who may delete
        /// them.
        /// </summary>
        [Fact, HappyPath]
        public async Task SavedAndTokenErrorPagesShowThePagesOwnMessages()
        {
            var id = unique("messages");
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                Assert.Equal(HttpStatusCode.OK, post(admin, "api/administration/forms/page", page(id, "~/App_Data/forms-output/" + id)));
                // The save message uses the FullName field and the saveToken placeholder. The
                // other two are plain text.
                foreach (var (kind, text) in new[] { ("save", "Saved for {{fields[\"FullName\"]}}: {{saveToken}}"), ("tokenerror", "Unknown token"), ("success", "Thank you") })
                    using (var stored = await admin.PostAsync($"api/administration/forms/page/{id}/messages/{kind}", new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(text), Encoding.UTF8, "application/json")))
                        Assert.Equal(text, (string)JObject.Parse(await stored.Content.ReadAsStringAsync())["content"]);
                // The success message can be read back on its own through its kind.
                Assert.Equal("Thank you", (string)JObject.Parse(await admin.GetStringAsync($"api/administration/forms/page/{id}/messages/success"))["content"]);
                // A PUT to a page id that does not exist answers 404 instead of creating the page.
                Assert.Equal(HttpStatusCode.NotFound, post(admin, $"api/administration/forms/page/nosuch-{id}", page(id, "~/App_Data/forms-output/" + id), HttpMethod.Put));
            }

            using (var alice = _site.SignedIn("alice"))
            {
                // The redirect after the save ends with savedId=, followed by the saved form's id.
                var saved = (await act(alice, id, (await open(alice, $"DFA/Generate/{id}")).session, "save", ("FullName", "Mia"), ("Receipts", "[]"))).location;
                // The rendered save message substitutes both placeholders, so the token is read
                // from it.
                var token = Regex.Match(await alice.GetStringAsync(saved), "Saved for Mia: ([A-Z0-9]+)").Groups[1].Value;
                // The message API needs both the token and the saved id, taken from the text after
                // the last '=' of the saved location.
                var message = JObject.Parse(await alice.GetStringAsync($"api/page/{id}/messages/save?token={token}&savedId={saved.Split('=').Last()}"));
                Assert.Equal($"Saved for Mia: {token}", (string)message["content"]);
                // An unknown token leads to the token-error screen, which shows the page's own
                // message.
                Assert.Contains("Unknown token", await alice.GetStringAsync($"DFA/TokenError/{id}?token=NOSUCHTOKEN"));
                Assert.Equal("Unknown token", (string)JObject.Parse(await alice.GetStringAsync($"api/page/{id}/messages/tokenerror?token=NOSUCHTOKEN"))["content"]);
                var submitted = (await act(alice, id, (await open(alice, $"DFA/Generate/{id}")).session, "submit", ("FullName", "Mia"), ("Receipts", "[]"))).location;
                // The submitted screen shows the page's success message.
                Assert.Contains("Thank you", await alice.GetStringAsync(submitted));
                // Swapping the submission id for a random Guid answers 404.
                Assert.Equal(HttpStatusCode.NotFound, (await alice.GetAsync(submitted.Split('=')[0] + "=" + Guid.NewGuid())).StatusCode);

                // The saved form is listed to its user alone, and only she may remove it.
                var savedId = saved.Split('=').Last();
                // The saved form is listed by its id, and its name is the resume token.
                var listed = JArray.Parse(await alice.GetStringAsync($"api/page/forms/{id}/saved")).Single();
                Assert.Equal((savedId, token), ((string)listed["id"], (string)listed["name"]));
                using (var bob = _site.SignedIn("bob"))
                {
                    // A second user sees an empty list, and deleting the first user's saved form
                    // answers 404 for them.
                    Assert.Equal("[]", await bob.GetStringAsync($"api/page/forms/{id}/saved"));
                    Assert.Equal(HttpStatusCode.NotFound, (await bob.DeleteAsync($"api/page/forms/saved/{savedId}")).StatusCode);
                }
                // The owner's delete answers 204, and the list is then empty.
                Assert.Equal(HttpStatusCode.NoContent, (await alice.DeleteAsync($"api/page/forms/saved/{savedId}")).StatusCode);
                Assert.Equal("[]", await alice.GetStringAsync($"api/page/forms/{id}/saved"));
            }
        }

        /// <summary>
        /// The submission's charge is taken from its Fee field. A provider that cannot reach its
        /// gateway rejects the payment, the form is returned and no output is written. A test
        /// provider that has been told to approve lets the submission through, and both
        /// transactions are recorded.
        /// </summary>
        [Fact, HappyPath]
        public async Task APaymentThatIsDeclinedFailsTheSubmissionAndOnePaidDeliversIt()
        {
            var id = unique("fees");
            var output = "~/App_Data/forms-output/" + id;
            // The page has a payer, a fee and a payment field. None is mandatory, and there are no
            // uploads or signature.
            var fields = new object[] { new { type = "custom", id = "Payer", name = "Payer" }, new { type = "custom", id = "Fee", name = "Fee" }, new { type = "payment", id = "Card", name = "Card" } };
            quota(true);
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                // Creates a payment instance for a provider, wrapping each setting's value in a
                // one-element array, and returns the new instance's id. It blocks so that it can
                // run inside the admin client's using block.
                string instance(string provider, params (string id, string value)[] settings)
                {
                    using (var created = admin.PostAsync("api/administration/payment/instances", new StringContent(JObject.FromObject(new { name = provider, providerId = provider, settings = settings.Select(s => new { s.id, value = new[] { s.value } }) }).ToString(), Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
                        return (string)JObject.Parse(created.Content.ReadAsStringAsync().GetAwaiter().GetResult())["id"];
                }

                // The charge amount is a template over the Fee field in AUD, so a fee of "25.50"
                // is charged as 25.50.
                object payments(string instanceId, string capability) => new { instanceId, capabilityId = capability, settings = new object[0], charge = new { amount = "{{fields[\"Fee\"]}}", currency = "AUD" } };

                // Sandbox settings for the first provider, which cannot reach its gateway here, so
                // every charge through it is declined.
                var gateway = instance("merchantwarrior", ("merchantUUID", "m"), ("apiKey", "k"), ("apiPassphrase", "p"), ("environment", "sandbox"));
                Assert.Equal(HttpStatusCode.OK, post(admin, "api/administration/forms/page", page(id, output, payments(gateway, "card"), fields)));
                using (var alice = _site.SignedIn("alice"))
                {
                    // A declined payment sends the browser back to the form instead of to a
                    // submitted page.
                    var declined = await act(alice, id, (await open(alice, $"DFA/Generate/{id}")).session, "submit", ("Payer", "Carl"), ("Fee", "25.50"), ("Card", "card-token"));
                    Assert.Equal($"/DFA/Generate/{id}", declined.location);
                    // The failure reason is shown on the regenerated form.
                    Assert.Contains("Payment Failed () - The Merchant Warrior gateway is not available", (await open(alice, declined.location)).html);
                }

                // Keeps only this page's transactions, because the transaction list covers the
                // whole site.
                var transactions = JObject.Parse(await admin.GetStringAsync("api/administration/payment/transactions"))["transactions"].Where(t => (string)t["pageId"] == id).ToArray();
                // A single rejected transaction is recorded for 25.50.
                Assert.Equal((25.50m, "rejected"), ((decimal)transactions.Single()["amount"], (string)transactions.Single()["status"]));
                // No output folder was created, so a failed payment delivers nothing.
                Assert.False(Directory.Exists(Path.Combine(_site.SiteDirectory, "App_Data", "forms-output", id)));

                // The test provider approves only when this test says so.
                var approving = instance("prirator-test");
                // Tells the test provider through the harness to approve charges. The request goes
                // through the anonymous client.
                Assert.Equal(HttpStatusCode.NoContent, (await _site.Client.PostAsync("harness/payments/approve?approve=true", null)).StatusCode);
                // The page is updated in place with a PUT to switch it to the approving provider.
                Assert.Equal(HttpStatusCode.OK, post(admin, $"api/administration/forms/page/{id}", page(id, output, payments(approving, "charge"), fields), HttpMethod.Put));
                using (var alice = _site.SignedIn("alice"))
                {
                    var paid = await act(alice, id, (await open(alice, $"DFA/Generate/{id}")).session, "submit", ("Payer", "Dora"), ("Fee", "10"), ("Card", "card-token"));
                    // The approved payment redirects to the submitted page.
                    Assert.StartsWith($"/DFA/Submitted/{id}?submissionId=", paid.location);
                }
                // Approval is switched off again so that later charges through the test provider
                // are not approved.
                await _site.Client.PostAsync("harness/payments/approve?approve=false", null);

                // The submission id was not captured, so the single metadata.xml is searched for
                // under the page's output folder.
                Assert.Contains(">Dora</Payer>", File.ReadAllText(Directory.GetFiles(Path.Combine(_site.SiteDirectory, "App_Data", "forms-output", id), "metadata.xml", SearchOption.AllDirectories).Single()));
                // The page now has one accepted and one rejected transaction, compared in sorted
                // order.
                Assert.Equal(new[] { "accepted", "rejected" }, JObject.Parse(await admin.GetStringAsync("api/administration/payment/transactions"))["transactions"].Where(t => (string)t["pageId"] == id).Select(t => (string)t["status"]).OrderBy(s => s));
            }
        }

        /// <summary>
        /// Checks the refusals: deleted files, unknown tokens, saving where it is switched off,
        /// unknown pages, anonymous users, exhausted quota, a cancelled session and a disabled
        /// page.
        /// </summary>
        [Fact]
        public async Task TheFormRefusesWhatItsRulesDoNotAllow()
        {
            var id = unique("rules");
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                Assert.Equal(HttpStatusCode.OK, post(admin, "api/administration/forms/page", page(id, "~/App_Data/forms-output/" + id)));
                // A second page, identical except that saving is switched off, writes to the same
                // output directory.
                var unsaved = JObject.FromObject(page(id + "-unsaved", "~/App_Data/forms-output/" + id));
                unsaved["sessions"]["enableSaving"] = false;
                Assert.Equal(HttpStatusCode.OK, post(admin, "api/administration/forms/page", unsaved));
            }

            using (var alice = _site.SignedIn("alice"))
            {
                var (_, session) = await open(alice, $"DFA/Generate/{id}");
                var file = await upload(alice, session, "gone.txt", "gone");
                // The delete answers the text "true", and the deleted file can no longer be
                // downloaded.
                Assert.Equal("true", await (await alice.PostAsync($"DFA/DeleteFile?sessionId={session}&attachmentId={file}", null)).Content.ReadAsStringAsync());
                Assert.Equal(HttpStatusCode.NotFound, (await alice.GetAsync($"DFA/DownloadFile?sessionId={session}&attachmentId={file}")).StatusCode);

                // An unknown token redirects to the token-error screen for the page, keeping the
                // token in the query.
                Assert.Equal($"/DFA/TokenError/{id}?token=NOSUCHTOKEN", (await alice.GetAsync($"DFA/Generate/{id}?token=NOSUCHTOKEN")).Headers.Location?.OriginalString);
                // Saving on the page where saving is switched off answers 400 Bad Request.
                Assert.Equal(HttpStatusCode.BadRequest, (await act(alice, id + "-unsaved", (await open(alice, $"DFA/Generate/{id}-unsaved")).session, "save", ("FullName", "x"), ("Receipts", "[]"))).status);
                // A page id that does not exist, and an anonymous request for an existing page,
                // both answer with a server error.
                Assert.Equal(HttpStatusCode.InternalServerError, (await alice.GetAsync("DFA/Generate/" + unique("nosuchpage"))).StatusCode);
                Assert.Equal(HttpStatusCode.InternalServerError, (await _site.Client.GetAsync($"DFA/Generate/{id}")).StatusCode);

                // Expires every pool, so the submit below finds no quota.
                quota(false);
                try
                {
                    // With no quota left, the submit answers 402 Payment Required.
                    Assert.Equal(HttpStatusCode.PaymentRequired, (await act(alice, id, session, "submit", ("FullName", "x"), ("Receipts", "[]"))).status);
                }
                finally
                {
                    // Runs even when the assertion fails, so the other tests on the shared site
                    // still find a pool.
                    quota(true);
                }

                // Cancelling sends the browser back to a fresh form.
                Assert.Equal($"/DFA/Generate/{id}", (await act(alice, id, session, "cancel")).location);
                // After the cancel, the old session can no longer submit or take uploads, and both
                // answer with a server error.
                Assert.Equal(HttpStatusCode.InternalServerError, (await act(alice, id, session, "submit", ("FullName", "x"), ("Receipts", "[]"))).status);
                using (var late = await alice.PostAsync($"DFA/UploadFile?sessionId={session}", new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes("late")), "file", "late.txt" } }))
                    Assert.Equal(HttpStatusCode.InternalServerError, late.StatusCode);

                // Disables the page through the administration apps API, which answers 200 OK.
                using (var admin = _site.SignedIn(SiteFixture.Administrator))
                    Assert.Equal(HttpStatusCode.OK, (await admin.PutAsync($"administration/apps/pages/{id}/disabled", null)).StatusCode);
                // Posting to a disabled page answers 404.
                Assert.Equal(HttpStatusCode.NotFound, (await act(alice, id, session, "submit", ("FullName", "x"), ("Receipts", "[]"))).status);
            }
        }
    }
}
