/*
 * Builds coversheets for a barcode coversheet page. It looks up the page, turns the metadata into
 * a barcode payload, and has the barcode generator draw it. The drawing goes either straight to
 * the caller's stream or into a memory buffer, which the PDF generator then places on a page with
 * the title and the values. Both entry points use getPage, payloadFor and valuesOf, so the barcode
 * and the printed list carry the same flattened values in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.BarcodeCoversheet;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Barcode;
using PriraTor.WebApps.Barcodes.Coversheet;
using PriraTor.WebApps.Barcodes.Generation;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using Serilog;

namespace PriraTor.WebApps.Barcodes.Apps.Coversheet
{
    /// <summary>
    /// The barcode carries the values as a query string ("Invoice=123&amp;Supplier=ACME+Ltd"), each
    /// value under its item id; values held in lists or objects are flattened to one entry each.
    /// Pdf417 barcodes get the number of columns set on the page.
    /// </summary>
    public class BarcodeCoversheetService : IBarcodeCoversheetService
    {
        private readonly IPageManagementService _pageManagement;
        private readonly IBarcodeGenerator _generator;
        private readonly PdfGenerator _pdfGenerator;
        private readonly ILogger _logger = Log.ForContext<BarcodeCoversheetService>();

        public BarcodeCoversheetService(IPageManagementService pageManagement, IBarcodeGenerator generator, PdfGenerator pdfGenerator)
        {
            _pageManagement = pageManagement;
            _generator = generator;
            _pdfGenerator = pdfGenerator;
        }

        public async Task GenerateBarcode(string pageId, IMetadataCollection metadata, Stream target, string barcodeType = null)
        {
            // getPage throws when the page is missing, and it runs first, so nothing is written to
            // the target in that case.
            var page = getPage(pageId);
            await _generator.Generate(payloadFor(page, metadata, barcodeType), target);
        }

        public async Task GeneratePdf(string pageId, IMetadataCollection metadata, Stream target, string barcodeType = null)
        {
            var page = getPage(pageId);

            // The barcode is drawn into memory first because the PDF needs the PNG bytes. The
            // buffer is disposed once the PDF has been written.
            using (var barcode = new MemoryStream())
            {
                await _generator.Generate(payloadFor(page, metadata, barcodeType), barcode);

                // Printed labels use the item name and fall back to the id, while the keys in the
                // barcode always use the id.
                var content = new CoversheetContent
                {
                    Title = page.Title,
                    Barcode = barcode.ToArray(),
                    Values = valuesOf(metadata).Select(item => new KeyValuePair<string, string>(item.Name ?? item.Id, item.Value)).ToList()
                };

                _logger.Debug("Writing the coversheet of page {pageId}", pageId);
                _pdfGenerator.Generate(content, target);
            }
        }

        private IBarcodeCoversheetPage getPage(string pageId)
        {
            // A missing page throws InvalidOperationException instead of returning null.
            return _pageManagement.GetPage<IBarcodeCoversheetPage>(pageId) ??
                   throw new InvalidOperationException($"Barcode coversheet page {pageId} could not be found");
        }

        private static BarcodePayload payloadFor(IBarcodeCoversheetPage page, IMetadataCollection metadata, string barcodeType)
        {
            // A given barcode type overrides the page's type only when it is non-empty. Columns
            // come only from a legacy BCG page; otherwise they are 0. Ids and values are
            // URL-encoded, so an '&' or '=' inside a value cannot split an entry: Invoice "12&3"
            // becomes "Invoice=12%263", and spaces become '+'.
            return new BarcodePayload
            {
                Type = string.IsNullOrEmpty(barcodeType) ? page.BarcodeType : barcodeType,
                Columns = ((page as LegacyPage)?.Page as BCGPage)?.BarcodeColumns ?? 0,
                Text = string.Join("&", valuesOf(metadata).Select(item => HttpUtility.UrlEncode(item.Id) + "=" + HttpUtility.UrlEncode(item.Value)))
            };
        }

        private static IEnumerable<SingleMetadataItem> valuesOf(IMetadataCollection metadata)
        {
            // Null metadata counts as empty, which gives an empty barcode text and no value lines.
            // Each item is flattened and the results are joined in order.
            return (metadata ?? (IMetadataCollection) MetadataCollection.Empty).SelectMany(item => item.Flatten());
        }
    }
}
