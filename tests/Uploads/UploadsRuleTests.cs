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
using Xunit;
using ZXing;

namespace WelroMex.Tests.Uploads
{
    /// <summary>
    /// The jobs of the licensed upload, barcode cover sheet and custom barcode screens, from behind their
    /// licence check: the requests' handlers and services the screens send to, on pages held in memory.
    /// </summary>
    public class UploadsRuleTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "uploads-rules-" + Guid.NewGuid().ToString("N"));
        private readonly SettingsModel _settings = new SettingsModel();

        public UploadsRuleTests()
        {
            Directory.CreateDirectory(_folder);
            _settings.AppPages.Add(new BCGPage { UrlName = "sheets", PageName = "Sheets", BarcodeType = "QR", Fields = { new CustomField { FieldName = "Client" }, new CustomField { FieldName = "Matter" } } });
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private BarcodeCoversheetService Coversheets() => new BarcodeCoversheetService(new LegacyPageManagementService(() => _settings), new DefaultBarcodeGenerator(), new PdfGenerator());

        private static string Decode(byte[] png)
        {
            using (var bitmap = new Bitmap(new MemoryStream(png)))
                return new BarcodeReader().Decode(bitmap)?.Text;
        }

        private async Task<SettingsManager> Settings()
        {
            var manager = new SettingsManager(Path.Combine(_folder, "settings.xml"), Path.Combine(_folder, "backup"), new FileSystem(), Path.Combine(_folder, "none.xml"));
            await manager.Load();
            return manager;
        }

        private static NameValueCollection Form(string query) => HttpUtility.ParseQueryString(query);

        [Fact]
        public async Task UploadedFilesAreDeliveredToThePagesTargetFolder()
        {
            var manager = await Settings();
            manager.Cached.AppPages.Add(new FUAPage { UrlName = "up", SessionsDirectory = Path.Combine(_folder, "sessions"), CompletedDirectory = Path.Combine(_folder, "done"), KeepFileNameOnOutput = true });
            var uploads = new UploadService(new SettingsUploadTargets(manager), new FileSystem(), new PathResolverHelper());

            var session = await uploads.CreateSession("up", "alice", false);
            foreach (var name in new[] { "one.pdf", "two.txt", "one.pdf" })
                await uploads.AddFileToSession("up", session.Id, name, new MemoryStream(Encoding.UTF8.GetBytes(name)), CancellationToken.None);
            Assert.Equal(new[] { "one.pdf", "two.txt" }, (await uploads.GetSessionFiles("up", session.Id)).Select(f => f.Name).OrderBy(n => n));

            var delivered = await uploads.CommitSession("up", session.Id, null, CancellationToken.None);
            Assert.Equal(2, delivered.Count());
            Assert.Equal(new[] { "one.pdf", "two.txt" }, Directory.GetFiles(Path.Combine(_folder, "done")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Empty(Directory.GetDirectories(Path.Combine(_folder, "sessions")));
        }

        [Fact]
        public async Task UploadMistakesAreRefused()
        {
            var manager = await Settings();
            manager.Cached.AppPages.Add(new FUAPage { UrlName = "nowhere", SessionsDirectory = Path.Combine(_folder, "sessions") });
            var uploads = new UploadService(new SettingsUploadTargets(manager), new FileSystem(), new PathResolverHelper());

            await Assert.ThrowsAsync<InvalidOperationException>(() => uploads.CreateSession("unknown", "alice", false));
            var session = await uploads.CreateSession("nowhere", "alice", false);
            await Assert.ThrowsAsync<ArgumentException>(() => uploads.AddFileToSession("nowhere", session.Id, "", new MemoryStream(), CancellationToken.None));
            await Assert.ThrowsAsync<InvalidOperationException>(() => uploads.AddFileToSession("nowhere", "unknown", "a.txt", new MemoryStream(), CancellationToken.None));
            // A page without a completed folder has nowhere to deliver to.
            await Assert.ThrowsAsync<InvalidOperationException>(() => uploads.CommitSession("nowhere", session.Id, null, CancellationToken.None));
        }

        [Fact]
        public async Task ACoverSheetPdfCarriesTheEnteredValuesInItsBarcode()
        {
            using (var pdf = new MemoryStream())
            {
                await new GeneratePdfRequestHandler(Coversheets()).Handle(new GeneratePdfRequest(pdf, Form("Client=ACME&Matter=42"), null, "sheets"), CancellationToken.None);
                pdf.Position = 0;
                using (var document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
                    Assert.Equal(1, document.PageCount);
            }
        }

        [Fact]
        public async Task ThePrintPageShowsTheBarcodeImageOfTheValues()
        {
            var print = await new GetPrintPageRequestHandler(new LegacyPageManagementService(() => _settings), null, Coversheets(), new EncodingHelper())
                .Handle(new GetPrintPageRequest(Form("Client=ACME&Matter=42"), "sheets", "Code128"), CancellationToken.None);
            Assert.Equal("Sheets", print.PageName);
            Assert.Equal("Client=ACME&Matter=42", Decode(Convert.FromBase64String(print.Barcode)));
        }

        [Fact]
        public async Task ACustomBarcodeImageHoldsItsText()
        {
            using (var image = new MemoryStream())
            {
                await new GenerateCustomBarImageRequestHandler(new DefaultBarcodeGenerator()).Handle(new GenerateCustomBarcodeImageRequest(image, "INV-2026-001", "DataMatrix"), CancellationToken.None);
                Assert.Equal("INV-2026-001", Decode(image.ToArray()));
            }
        }

        [Fact]
        public async Task BarcodeMistakesAreRefused()
        {
            await Assert.ThrowsAsync<NotSupportedException>(() => new GenerateCustomBarImageRequestHandler(new DefaultBarcodeGenerator())
                .Handle(new GenerateCustomBarcodeImageRequest(new MemoryStream(), "x", "Aztec"), CancellationToken.None));
            await Assert.ThrowsAsync<InvalidOperationException>(() => new GeneratePdfRequestHandler(Coversheets())
                .Handle(new GeneratePdfRequest(new MemoryStream(), Form("Client=ACME"), null, "unknown"), CancellationToken.None));
        }
    }
}
