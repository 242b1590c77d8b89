/*
 * Runs the upload, barcode cover sheet, custom barcode and monitoring handlers in process, without
 * the web server, on settings kept in memory or in a per-test temporary folder. The constructor
 * creates the folder and adds a BCGPage named sheets, with a QR barcode and two fields, to
 * _settings; Coversheets and the print page read that page through LegacyPageManagementService,
 * and Dispose deletes the folder. Settings gives a loaded SettingsManager, and the upload and
 * monitoring tests add their pages to its Cached settings. Request and the nested Context,
 * FakeRequest and FakeResponse give handlers a UrlHelper and a principal. OnlyAlice authorizes a
 * single user name, and Decode reads barcodes back from image bytes.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using PdfSharp.Pdf.IO;
using PriraTor.Libraries.Testing.Serilog.XunitSink;
using PriraTor.Libraries.Testing.Shared;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.BarcodeCoversheet;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Upload;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.App.Upload;
using PriraTor.WebApps.Barcodes.Apps.Coversheet;
using PriraTor.WebApps.Barcodes.Coversheet;
using PriraTor.WebApps.Barcodes.Generation;
using PriraTor.WebApps.Util.Encoding;
using WelroMex.Administration;
using WelroMex.MVC.Helpers;
using WelroMex.MVC.Pages.Barcodes.Requests;
using WelroMex.MVC.Pages.Barcodes.Requests.Handlers;
using WelroMex.MVC.Pages.CustomBarcode.Requests;
using WelroMex.MVC.Pages.CustomBarcode.Requests.Handlers;
using WelroMex.MVC.Pages.Upload;
using WelroMex.MVC.Pages.Upload.Requests;
using WelroMex.MVC.Pages.Upload.Requests.Handlers;
using System.Security.Principal;
using System.Web.Mvc;
using System.Web.Routing;
using Autofac;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Monitoring.Query;
using PriraTor.WebApps.Monitoring.Query.Directory;
using WelroMex.Controllers;
using WelroMex.Models.MTF;
using WelroMex.Pages.Monitoring;
using Xunit;
using Xunit.Abstractions;
using ZXing;

namespace WelroMex.Tests.Uploads
{
    /// <summary>
    /// The jobs of the licensed upload, barcode cover sheet and custom barcode screens, from behind their
    /// licence check: the requests' handlers and services the screens send to, on pages held in memory.
    /// </summary>
    // In one collection with the other LoggerTest classes, so the global logger is the running test's.
    [Collection("site")]
    public class UploadsRuleTests : LoggerTest, IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "uploads-rules-" + Guid.NewGuid().ToString("N"));
        private readonly SettingsModel _settings = new SettingsModel();

        public UploadsRuleTests(ITestOutputHelper output) : base(output)
        {
            Directory.CreateDirectory(_folder);
            _settings.AppPages.Add(new BCGPage { UrlName = "sheets", PageName = "Sheets", BarcodeType = "QR", Fields = { new CustomField { FieldName = "Client" }, new CustomField { FieldName = "Matter" } } });
        }

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Builds a new service on every call, each reading _settings through the delegate, so
        /// pages added to _settings are seen.
        /// </summary>
        private BarcodeCoversheetService Coversheets() => new BarcodeCoversheetService(new LegacyPageManagementService(() => _settings), new DefaultBarcodeGenerator(), new PdfGenerator());

        private static string Decode(byte[] png)
        {
            // Returns null when no barcode is found, so a failed read shows as an unequal value
            // rather than an exception.
            using (var bitmap = new Bitmap(new MemoryStream(png)))
                return new BarcodeReader().Decode(bitmap)?.Text;
        }

        private async Task<SettingsManager> Settings()
        {
            // Every path lies inside the test folder, so loading and any backup stay per test;
            // Load is awaited before Cached is used.
            var manager = new SettingsManager(Path.Combine(_folder, "settings.xml"), Path.Combine(_folder, "backup"), new FileSystem(), Path.Combine(_folder, "none.xml"));
            await manager.Load();
            return manager;
        }

        /// <summary>
        /// Parses a query string such as the Client and Matter pairs below into the form values the
        /// barcode handlers read.
        /// </summary>
        private static NameValueCollection Form(string query) => HttpUtility.ParseQueryString(query);

        [Fact, HappyPath]
        public async Task UploadedFilesAreDeliveredToThePagesTargetFolder()
        {
            var manager = await Settings();
            manager.Cached.AppPages.Add(new FUAPage { UrlName = "up", SessionsDirectory = Path.Combine(_folder, "sessions"), CompletedDirectory = Path.Combine(_folder, "done"), KeepFileNameOnOutput = true });
            var uploads = new UploadService(new SettingsUploadTargets(manager), new FileSystem(), new PathResolverHelper());

            // The session is opened for the same user name that the handler's principal carries,
            // the one OnlyAlice permits.
            var session = await uploads.CreateSession("up", "alice", false);
            var (url, user) = Request("FUA", "alice");
            var handler = new UploadFilesRequestHandler(user, uploads, new OnlyAlice(), new UploadFileModelFactory(url, new FileSystem()), new LegacyPageManagementService(() => manager.Cached));
            // one.pdf is added twice, yet the session lists it once, so a repeated name does not
            // create a second file.
            foreach (var name in new[] { "one.pdf", "two.txt", "one.pdf" })
            {
                var added = (await handler.Handle(new UploadFilesRequest("up", session.Id, name, new MemoryStream(Encoding.UTF8.GetBytes(name))), CancellationToken.None)).Files.Single();
                // Each URL is the FUAPage route's Download action for the page, with the session
                // id and file name as query values; FakeRequest's application path "/" gives the
                // leading slash.
                Assert.Equal($"/FUA/Download/up?sessionId={session.Id}&filename={name}", added.Url);
            }
            Assert.Equal(new[] { "one.pdf", "two.txt" }, (await uploads.GetSessionFiles("up", session.Id)).Select(f => f.Name).OrderBy(n => n));

            // Committing delivers the two distinct files to the completed folder and leaves no
            // session folder behind, as the next three assertions check.
            var delivered = await uploads.CommitSession("up", session.Id, null, CancellationToken.None);
            Assert.Equal(2, delivered.Count());
            Assert.Equal(new[] { "one.pdf", "two.txt" }, Directory.GetFiles(Path.Combine(_folder, "done")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Empty(Directory.GetDirectories(Path.Combine(_folder, "sessions")));
        }

        [Fact]
        public async Task UploadMistakesAreRefused()
        {
            var manager = await Settings();
            // This page has a sessions folder but no completed folder.
            manager.Cached.AppPages.Add(new FUAPage { UrlName = "nowhere", SessionsDirectory = Path.Combine(_folder, "sessions") });
            var uploads = new UploadService(new SettingsUploadTargets(manager), new FileSystem(), new PathResolverHelper());

            await Assert.ThrowsAsync<InvalidOperationException>(() => uploads.CreateSession("unknown", "alice", false));
            var session = await uploads.CreateSession("nowhere", "alice", false);
            // An empty file name is an argument error, while an unknown session id is an
            // InvalidOperationException.
            await Assert.ThrowsAsync<ArgumentException>(() => uploads.AddFileToSession("nowhere", session.Id, "", new MemoryStream(), CancellationToken.None));
            await Assert.ThrowsAsync<InvalidOperationException>(() => uploads.AddFileToSession("nowhere", "unknown", "a.txt", new MemoryStream(), CancellationToken.None));
            // A page without a completed folder has nowhere to deliver to.
            await Assert.ThrowsAsync<InvalidOperationException>(() => uploads.CommitSession("nowhere", session.Id, null, CancellationToken.None));
        }

        [Fact, HappyPath]
        public async Task ACoverSheetPdfIsMadeFromTheEnteredValues()
        {
            using (var pdf = new MemoryStream())
            {
                // The form values and the url name sheets, with no principal passed, yield a
                // one-page PDF in the stream, which is rewound before PdfSharp opens it.
                await new GeneratePdfRequestHandler(Coversheets()).Handle(new GeneratePdfRequest(pdf, Form("Client=ACME&Matter=42"), null, "sheets"), CancellationToken.None);
                pdf.Position = 0;
                using (var document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
                    Assert.Equal(1, document.PageCount);
            }
        }

        [Fact, HappyPath]
        public async Task ThePrintPageShowsTheBarcodeImageOfTheValues()
        {
            // The print page comes from the sheets page, so its name is Sheets and its barcode is
            // a base64 image holding the raw query text.
            var print = await new GetPrintPageRequestHandler(new LegacyPageManagementService(() => _settings), null, Coversheets(), new EncodingHelper())
                .Handle(new GetPrintPageRequest(Form("Client=ACME&Matter=42"), "sheets", "Code128"), CancellationToken.None);
            Assert.Equal("Sheets", print.PageName);
            Assert.Equal("Client=ACME&Matter=42", Decode(Convert.FromBase64String(print.Barcode)));
        }

        [Fact, HappyPath]
        public async Task ACustomBarcodeImageHoldsItsText()
        {
            using (var image = new MemoryStream())
            {
                // The image written to the stream opens as a Bitmap, and decoding it gives back
                // exactly the text that was passed.
                await new GenerateCustomBarImageRequestHandler(new DefaultBarcodeGenerator()).Handle(new GenerateCustomBarcodeImageRequest(image, "INV-2026-001", "DataMatrix"), CancellationToken.None);
                Assert.Equal("INV-2026-001", Decode(image.ToArray()));
            }
        }

        [Fact]
        public async Task BarcodeMistakesAreRefused()
        {
            // Asking for Aztec throws NotSupportedException, and an unknown page name throws
            // InvalidOperationException.
            await Assert.ThrowsAsync<NotSupportedException>(() => new GenerateCustomBarImageRequestHandler(new DefaultBarcodeGenerator())
                .Handle(new GenerateCustomBarcodeImageRequest(new MemoryStream(), "x", "Aztec"), CancellationToken.None));
            await Assert.ThrowsAsync<InvalidOperationException>(() => new GeneratePdfRequestHandler(Coversheets())
                .Handle(new GeneratePdfRequest(new MemoryStream(), Form("Client=ACME"), null, "unknown"), CancellationToken.None));
        }
    
        private class OnlyAlice : IPermissionsService
        {
            /// <summary>
            /// Only the principal's name decides; resource and operation are ignored.
            /// </summary>
            public bool Authorize(IPrincipal principal, string resource, string operation) => principal.Identity.Name == "alice";
            /// <summary>
            /// Listing authorized users is not used by these tests and throws.
            /// </summary>
            public System.Collections.Generic.IEnumerable<PriraTor.WebApps.Authentication.UserSummary> Authorized(string resource, string operation) => throw new NotSupportedException();
        }

        /// <summary>
        /// Together with FakeResponse and Context, this supplies just what UrlHelper needs: an
        /// application root, empty server variables, paths left unchanged, an items dictionary and
        /// no services.
        /// </summary>
        private class FakeRequest : HttpRequestBase
        {
            public override string ApplicationPath => "/";
            public override NameValueCollection ServerVariables { get; } = new NameValueCollection();
        }

        private class FakeResponse : HttpResponseBase
        {
            public override string ApplyAppPathModifier(string virtualPath) => virtualPath;
        }

        private class Context : HttpContextBase
        {
            public Context(string user) => User = new GenericPrincipal(new GenericIdentity(user), new string[0]);
            public override IPrincipal User { get; set; }
            public override HttpRequestBase Request { get; } = new FakeRequest();
            public override HttpResponseBase Response { get; } = new FakeResponse();
            public override System.Collections.IDictionary Items { get; } = new System.Collections.Hashtable();
            public override object GetService(Type serviceType) => null;
        }

        /// <summary>
        /// A request of the user to a page screen, with the site's routes of the upload and monitoring screens.
        /// </summary>
        private static (UrlHelper, IPrincipal) Request(string screen, string user)
        {
            var routes = new RouteCollection();
            // MTFPage takes the folder as its last path segment, so links into a folder look like
            // /MTF/Index/mtf/{id}.
            routes.MapRoute("MTFPage", "MTF/{action}/{urlname}/{folder}", new { controller = "MTF", action = "Index", urlname = UrlParameter.Optional });
            routes.MapRoute("FUAPage", "FUA/{action}/{urlname}", new { controller = "FUA", action = "Index" });
            var context = new Context(user);
            // The route values name the given screen's controller with action Index, the current
            // route UrlHelper builds links from.
            return (new UrlHelper(new RequestContext(context, new RouteData { Values = { ["controller"] = screen, ["action"] = "Index" } }), routes), context.User);
        }

        /// <summary>
        /// The monitoring screens (MTF/{action}/{urlname}/{folder}): a page's folders, one folder's folders and
        /// files without the excluded extensions, and a file's download; a user the page does not allow is not found.
        /// </summary>
        [Fact, HappyPath]
        public async Task TheMonitoringScreensBrowseAWatchedFolder()
        {
            var watched = Path.Combine(_folder, "watch");
            // The watched folder holds one subfolder and two files, and the page excludes the .tmp
            // extension.
            Directory.CreateDirectory(Path.Combine(watched, "sub"));
            File.WriteAllText(Path.Combine(watched, "one.txt"), "one");
            File.WriteAllText(Path.Combine(watched, "skip.tmp"), "skip");
            var manager = await Settings();
            var folder = Guid.NewGuid();
            manager.Cached.AppPages.Add(new MTFPage { UrlName = "mtf", PageName = "Watch", AllowDownloadingFiles = true, ExcludedFileTypes = ".tmp", Observees = new Observee[] { new DirectoryObservee { Id = folder, Name = "Folder", Enabled = true, Path = watched } } });
            var container = new ContainerBuilder();
            container.RegisterType<DirectoryQueryService>().As<IObserveeQueryService<DirectoryObservee>>();
            container.RegisterInstance<IFileSystem>(new FileSystem());
            container.RegisterInstance<IPathResolverHelper>(new PathResolverHelper());
            var resolver = new AutofacQueryResolver(container.Build());
            // A fresh controller is built on every call with its own request context for the named
            // user, so the page's permission check sees that user.
            MTFController screen(string user)
            {
                var (url, _) = Request("MTF", user);
                var controller = new MTFController(new LegacyPageManagementService(() => manager.Cached), resolver, new OnlyAlice(), manager) { Url = url };
                controller.ControllerContext = new ControllerContext(url.RequestContext, controller);
                return controller;
            }

            var pageModel = (MTFFoldersFilesModel)((ViewResult)await screen("alice").Index("mtf")).Model;
            // The folder id is formatted with "N", as 32 hex digits without dashes; the count is 3
            // for a folder holding one subfolder and two files.
            Assert.Equal($"Folder:3:/MTF/Index/mtf/{folder:N}", string.Join(",", pageModel.Folders.Select(f => $"{f.Name}:{f.Count}:{f.ViewUrl}")));
            var folderModel = (MTFFoldersFilesModel)((ViewResult)await screen("alice").Index("mtf", folder.ToString("N"))).Model;
            Assert.Equal(new[] { "Watch", "Folder" }, folderModel.BreadCrumb.Select(b => b.Name));
            Assert.Equal("sub", folderModel.Folders.Single().Name);
            var file = folderModel.Files.Single();
            Assert.Equal("one.txt", file.Name);
            // The file's ViewUrl is relative, so a throwaway host is prefixed to let Uri parse it
            // and yield the file query value that Download takes.
            var download = (FileStreamResult)await screen("alice").Download("mtf", folder.ToString("N"), HttpUtility.ParseQueryString(new Uri("http://h" + file.ViewUrl).Query)["file"]);
            Assert.Equal("one.txt", download.FileDownloadName);
            Assert.Equal("one", new StreamReader(download.FileStream).ReadToEnd());

            // Both a user OnlyAlice refuses and an unknown folder id come out as an HttpException
            // with code 404.
            Assert.Equal(404, (await Assert.ThrowsAsync<HttpException>(() => screen("bob").Index("mtf"))).GetHttpCode());
            Assert.Equal(404, (await Assert.ThrowsAsync<HttpException>(() => screen("alice").Index("mtf", "unknown"))).GetHttpCode());
        }
    }
}
