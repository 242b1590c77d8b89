/*
 * Handles a PDF request by parsing the posted name/value data into metadata. That metadata is
 * passed with the page id, target stream and barcode type to the coversheet service, which writes
 * the PDF into the stream.
 */
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Barcodes.Apps.Coversheet;
using PriraTor.WebApps.Metadata;
using WelroMex.MVC.Helpers;
using MediatR;

namespace WelroMex.MVC.Pages.Barcodes.Requests.Handlers
{
    public class GeneratePdfRequestHandler : IRequestHandler<GeneratePdfRequest>
    {
        private readonly IBarcodeCoversheetService _barcodeService;

        public GeneratePdfRequestHandler(IBarcodeCoversheetService barcodeService)
        {
            _barcodeService = barcodeService;
        }

        public async Task<Unit> Handle(GeneratePdfRequest request, CancellationToken cancellationToken)
        {
            var metadata = NameValueMetadataParser.Parse(request.Data);

            await _barcodeService.GeneratePdf(request.PageId, metadata, request.Target, request.BarcodeType);

            // The PDF exists only in the caller's stream, so the handler returns MediatR's empty
            // Unit result.
            return Unit.Value;
        }
    }
}
