/*
 * Tests the file approval screens through the running site, and the ApprovalFiles folder and
 * sidecar rules directly. FaaTests writes files and their XML sidecars into the faa folder beside
 * the site directory, calls the FAA actions as alice, bob or the administrator, and reads the
 * moved files and sidecars from the approved, rejected and pending folders. URLs name a user's
 * folder by the Base64 of the e-mail address, while folders on disk use the plain address.
 * FaaRuleTests builds an FAAPage in memory over a temp folder and calls the static rules without
 * the site.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Mvc;
using System.Xml.Linq;
using PriraTor.Libraries.Testing.Shared;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Util.Encoding;
using WelroMex.Pages.FAA;
using WelroMex.Tests.Harness;
using Xunit;

namespace WelroMex.Tests.Forms
{
    /// <summary>
    /// The file approval screens (FAA/{action}/{urlname}/{folder}) through the running site, on the page
    /// "approvals" the harness seeds, with files put in its approver folders: the list, overview and search
    /// stop at the product licence; the detail, file, archive and process actions answer behind it.
    /// </summary>
    [Collection("site")]
    public class FaaTests
    {
        /// <summary>
        /// The folder segment in FAA URLs is the Base64 of the address.
        /// </summary>
        private static readonly string AliceFolder = new EncodingHelper().ToBase64("alice@example.org");
        private readonly SiteFixture _site;
        private readonly string _faa;

        public FaaTests(SiteFixture site)
        {
            _site = site;
            // The faa folder is a sibling of the site directory, not inside it.
            _faa = Path.Combine(Path.GetDirectoryName(site.SiteDirectory), "faa");
        }

        /// <summary>
        /// A file waiting in alice's folder with its sidecar holding the invoice number.
        /// </summary>
        private string pending(string name, string invoice)
        {
            // The file goes into alice's pending folder, and its sidecar takes the same name with
            // an .xml extension, so "detail-x.txt" pairs with "detail-x.xml".
            var folder = Path.Combine(_faa, "pending", "alice@example.org");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), "content of " + name);
            new XDocument(new XElement("EWA-File", new XAttribute("EWA-App", true), new XElement("MetaData", new XElement("Invoice", invoice))))
                .Save(Path.ChangeExtension(Path.Combine(folder, name), ".xml"));
            return name;
        }

        /// <summary>
        /// The call blocks on the async client and returns the whole response, so callers can read
        /// Location and content headers.
        /// </summary>
        private static (HttpStatusCode status, string body, HttpResponseMessage response) get(HttpClient client, string url)
        {
            var response = client.GetAsync(url).GetAwaiter().GetResult();
            return (response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult(), response);
        }

        /// <summary>
        /// The file id goes in the query string and the buttons and fields as a URL-encoded form.
        /// </summary>
        private static HttpResponseMessage process(HttpClient client, string fileId, params (string, string)[] fields) =>
            client.PostAsync($"FAA/Process/approvals/{AliceFolder}?fileId={fileId}", new FormUrlEncodedContent(
                fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))).GetAwaiter().GetResult();

        [Fact, HappyPath]
        public void TheIndexOpensTheUsersFolderAndTheListOverviewAndSearchStopAtTheLicence()
        {
            // The index opens the folder of the user's e-mail address; a user without one stays on it.
            var alice = _site.SignedIn("alice");
            // The client does not follow redirects, so the test checks where Location points.
            Assert.Equal($"/FAA/List/approvals/{AliceFolder}", get(alice, "FAA/Index/approvals").response.Headers.Location.OriginalString);
            // The administrator has no e-mail address and stays on the index with a notice.
            Assert.Contains("Sign in with an account that has an e-mail address", get(_site.SignedIn(SiteFixture.Administrator), "FAA/Index/approvals").body);
            // All three screens redirect to the licence status page, since the site has no product
            // licence.
            foreach (var url in new[] { $"FAA/List/approvals/{AliceFolder}", "FAA/Overview/approvals", "FAA/Search/approvals?searchDropDown=Invoice&searchTextBox=1" })
            {
                var (status, _, response) = get(alice, url);
                Assert.Equal(HttpStatusCode.Redirect, status);
                Assert.StartsWith("/License/Status?message=It%20appears%20you%20are%20not%20licensed", response.Headers.Location.OriginalString);
            }
        }

        [Fact, HappyPath]
        public void TheDetailShowsAFileWithItsFields()
        {
            var file = pending("detail-" + Guid.NewGuid().ToString("N") + ".txt", "INV-41");
            var (status, body, _) = get(_site.SignedIn("alice"), $"FAA/Detail/approvals/{AliceFolder}?fileId={file}");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains(file, body);
            // The detail form is filled from the sidecar's MetaData.
            Assert.Contains("value=\"INV-41\"", body);
            Assert.Contains($"/FAA/DownloadFile/approvals/{AliceFolder}?fileId={file}", body);

            // A missing file sends the user back to the list.
            var (missing, _, response) = get(_site.SignedIn("alice"), $"FAA/Detail/approvals/{AliceFolder}?fileId=none.txt");
            Assert.Equal(HttpStatusCode.Redirect, missing);
            Assert.Equal($"/FAA/List/approvals/{AliceFolder}", response.Headers.Location.OriginalString);
        }

        [Fact, HappyPath]
        public void TheFilesAreShownAndDownloaded()
        {
            var file = pending("show-" + Guid.NewGuid().ToString("N") + ".txt", "INV-42");
            var alice = _site.SignedIn("alice");
            // DisplayFile answers with the file's raw content.
            var (status, body, _) = get(alice, $"FAA/DisplayFile/approvals/{AliceFolder}?fileId={file}");
            Assert.Equal((HttpStatusCode.OK, "content of " + file), (status, body));
            var (_, downloaded, response) = get(alice, $"FAA/DownloadFile/approvals/{AliceFolder}?fileId={file}");
            Assert.Equal("content of " + file, downloaded);
            // The disposition file name may be quoted, so quotes are trimmed before comparing.
            Assert.Equal(file, response.Content.Headers.ContentDisposition.FileName.Trim('"'));

            // Archived files are read from rejected/EWA-ExceptionArchive/<address>.
            var archive = Path.Combine(_faa, "rejected", "EWA-ExceptionArchive", "alice@example.org");
            Directory.CreateDirectory(archive);
            File.WriteAllText(Path.Combine(archive, "old.txt"), "archived");
            Assert.Equal("archived", get(alice, $"FAA/DownloadArchivedFile/approvals/{AliceFolder}?fileId=old.txt").body);

            // Unknown files and names leading out of the folder are not found.
            foreach (var url in new[] { $"FAA/DownloadFile/approvals/{AliceFolder}?fileId=none.txt", $"FAA/DisplayFile/approvals/{AliceFolder}?fileId=..%2F..%2Fapproved%2Fx.txt",
                         $"FAA/DownloadArchivedFile/approvals/{AliceFolder}?fileId=none.txt" })
                Assert.Equal(HttpStatusCode.NotFound, get(alice, url).status);
        }

        [Fact, HappyPath]
        public void ProcessApprovesRejectsRoutesAndMovesFiles()
        {
            var alice = _site.SignedIn("alice");
            var approved = pending("approve-" + Guid.NewGuid().ToString("N") + ".txt", "INV-43");
            // Approving with a changed Invoice redirects to the list with openNextFile=False.
            var response = process(alice, approved, ("buttonAction", "approve"), ("Invoice", "INV-43b"));
            Assert.Equal($"/FAA/List/approvals/{AliceFolder}?openNextFile=False", response.Headers.Location.OriginalString);
            // The output sidecar is found by the original name kept in FileInfo/FileName, since
            // the approved folder may hold others.
            var output = Directory.GetFiles(Path.Combine(_faa, "approved", "alice@example.org"), "*.xml").Select(XDocument.Load)
                .Single(x => x.Root.Element("FileInfo").Element("FileName").Value == approved);
            // MetaData holds the form's Invoice value, not the sidecar's, followed by who
            // processed the file.
            Assert.Equal(new[] { "Invoice:INV-43b", "ProcessedBy:alice", "ProcessedByEmail:alice@example.org" }, output.Root.Element("MetaData").Elements().Select(e => e.Name + ":" + e.Value));
            Assert.Equal("submitted", output.Root.Element("History").Element("Event").Attribute("action").Value);
            // Approval moves the file out of pending.
            Assert.False(File.Exists(Path.Combine(_faa, "pending", "alice@example.org", approved)));

            var rejected = pending("reject-" + Guid.NewGuid().ToString("N") + ".txt", "INV-44");
            // The reject comment is kept on the History event in the rejected sidecar.
            process(alice, rejected, ("buttonAction", "reject"), ("rejectComments", "wrong amount"));
            var rejection = Directory.GetFiles(Path.Combine(_faa, "rejected", "alice@example.org"), "*.xml").Select(XDocument.Load)
                .Single(x => x.Root.Element("FileInfo").Element("FileName").Value == rejected);
            Assert.Equal("wrong amount", rejection.Root.Element("History").Element("Event").Element("Comments").Value);

            // SMTP is pointed at a local sink so the routing notice can be captured.
            var routed = pending("route-" + Guid.NewGuid().ToString("N") + ".txt", "INV-45");
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var mail = new ManagementSiteTests.SmtpSink())
            {
                var smtp = new StringContent($"{{\"smtpHostName\":\"127.0.0.1\",\"smtpPort\":\"{mail.Port}\",\"smtpSecurity\":\"None\",\"smtpFromAdddress\":\"faa@example.org\"}}", System.Text.Encoding.UTF8, "application/json");
                Assert.Equal(HttpStatusCode.OK, admin.PostAsync("administration/notifications/smtp", smtp).GetAwaiter().GetResult().StatusCode);
                // The route target is given as a Base64 address, like the folder segment.
                process(alice, routed, ("buttonAction", "route"), ("routeTargetUser", new EncodingHelper().ToBase64("bob@example.org")), ("routeComments", "for you"));
                Assert.Equal("bob@example.org", mail.Recipients.Single());
                // The notice names the file as it is now called in bob's folder.
                var moved = Path.GetFileName(Directory.GetFiles(Path.Combine(_faa, "pending", "bob@example.org"), "*.txt").Single(f => File.ReadAllText(f) == "content of " + routed));
                // Quoted-printable soft line breaks are removed before searching the message text.
                Assert.Contains($"The file {moved} was routed to you on Approvals.", mail.Messages.Single().Replace("=\r\n", "").Replace("=\n", ""));
            }
            // Routing moves the sidecar into bob's pending folder with a route event, the comment
            // and the page it came from.
            var route = Directory.GetFiles(Path.Combine(_faa, "pending", "bob@example.org"), "*.xml").Select(XDocument.Load)
                .Single(x => x.Root.Element("FileInfo").Element("FileName").Value == routed).Root.Element("History").Element("Event");
            Assert.Equal(("route", "for you", "approvals"), (route.Attribute("action").Value, route.Element("Comments").Value, route.Element("RoutedFromPage").Value));

            // An indexing page without an import folder is passed over when the moved file's page is looked for.
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
                Indexing.IndexingSiteTests.createPage(admin, null).GetAwaiter().GetResult();
            // The indexing page created just above has no import folder and must be skipped.
            var held = pending("move-" + Guid.NewGuid().ToString("N") + ".txt", "INV-46");
            // moveFileField names the form field that holds the target, so the file moves to
            // folder "held".
            var move = process(alice, held, ("buttonAction", "movefile"), ("moveFileField", "MoveTo"), ("MoveTo", "held"));
            Assert.Equal($"/FAA/List/approvals/{AliceFolder}", move.Headers.Location.OriginalString);
            // The moved file lands under the site's App_Data/FAA/held/<address>.
            Assert.True(File.Exists(Path.Combine(_site.SiteDirectory, "App_Data", "FAA", "held", "alice@example.org", held)));

            // A file processed already sends the user back to the list with a warning.
            var again = process(alice, approved, ("buttonAction", "approve"));
            // The original file has already left pending, so approving it again redirects to the
            // list without openNextFile.
            Assert.Equal($"/FAA/List/approvals/{AliceFolder}", again.Headers.Location.OriginalString);
        }
    }

    /// <summary>
    /// The folder rules behind the approval screens, on a page held in memory and folders under a temp dir.
    /// </summary>
    public class FaaRuleTests : IDisposable
    {
        /// <summary>
        /// A per-instance temp folder, created by the tests themselves and removed in Dispose only
        /// if it exists.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "faa-rules-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        [Fact]
        public void FolderPathsFollowTheSubFolderSettingsAndStayInside()
        {
            // With ApprovedSubFolders false the submitted path is the approved folder itself,
            // without the user's folder.
            var page = new FAAPage { PendingDirectory = Path.Combine(_folder, "p"), ApprovedDirectory = Path.Combine(_folder, "a"), RejectedDirectory = Path.Combine(_folder, "r"), ApprovedSubFolders = false };
            var bob = new EncodingHelper().ToBase64("bob@example.org");
            // Pending adds the decoded address as a folder.
            Assert.Equal(Path.Combine(_folder, "p", "bob@example.org"), ApprovalFiles.GetEwaFolderPath(page, ApprovalFiles.PathTypes.Pending, bob).Result);
            Assert.Equal(Path.Combine(_folder, "a"), ApprovalFiles.GetEwaFolderPath(page, ApprovalFiles.PathTypes.Submitted, bob).Result);
            // The exception archive sits under the rejected folder, then the address.
            Assert.Equal(Path.Combine(_folder, "r", "EWA-ExceptionArchive", "bob@example.org"), ApprovalFiles.GetEwaFolderPath(page, ApprovalFiles.PathTypes.ExceptionedArchive, bob).Result);
            // An encoded name that climbs out of the pending folder is refused.
            Assert.Throws<ArgumentException>(() => ApprovalFiles.GetEwaFolderPath(page, ApprovalFiles.PathTypes.Pending, new EncodingHelper().ToBase64("../a")).GetAwaiter().GetResult());

            Directory.CreateDirectory(_folder);
            var taken = Path.Combine(_folder, "scan.pdf");
            File.WriteAllText(taken, "");
            File.WriteAllText(Path.Combine(_folder, "scan_1.pdf"), "");
            // scan.pdf and scan_1.pdf are taken, so the next free name is scan_2.pdf.
            Assert.Equal(Path.Combine(_folder, "scan_2.pdf"), ApprovalFiles.NextAvailableFilename(taken));
        }

        /// <summary>
        /// Only IsAuthenticated is overridden, answering false.
        /// </summary>
        private class Anonymous : System.Web.HttpRequestBase
        {
            public override bool IsAuthenticated => false;
        }

        [Fact]
        public void TheSidecarKeepsItsHistoryAndLeavesOutTheFormControls()
        {
            Directory.CreateDirectory(_folder);
            var sidecar = Path.Combine(_folder, "f.xml");
            new XDocument(new XElement("EWA-File", new XElement("FileInfo", new XElement("FileName", "scan.pdf")), new XElement("BatchInfo", new XElement("Batch", "7")))).Save(sidecar);
            // A route event is added to the sidecar's history before the new document is built
            // from it.
            ApprovalFiles.AddRouteNodeToHistory(sidecar, "alice@example.org", "route", "check", "bob@example.org", "approvals", null);

            // Two Tags values are added; buttonAction and routeComments are form controls, not
            // metadata.
            var form = new FormCollection { { "Invoice", "12" }, { "Tags", "a" }, { "buttonAction", "approve" }, { "routeComments", "x" } };
            form.Add("Tags", "b");
            var document = ApprovalFiles.CreateEwaXmlDocument(sidecar, "f.pdf", "approve", new Anonymous(), null, form, new List<PriraTor.WebApps.Administration.Fields.Field>());

            // Repeated values are joined with ';', giving "a;b", and the controls are left out.
            Assert.Equal(new[] { "Invoice:12", "Tags:a;b" }, document.Root.Element("MetaData").Elements().Select(e => e.Name + ":" + e.Value));
            Assert.Equal("7", document.Root.Element("BatchInfo").Element("Batch").Value);
            // The sidecar's FileInfo is kept as FileInfo-Original because the new file name is
            // f.pdf.
            Assert.Equal("scan.pdf", document.Root.Element("FileInfo-Original").Element("FileName").Value);
            var history = ApprovalFiles.GetHistoryFromXmlFile(sidecar).Single();
            // The action was written as "route" and reads back as "Route".
            Assert.Equal(("Route", "bob@example.org", "check"), (history.Action, history.RoutedToUser, history.Comments));
        }
    }
}
