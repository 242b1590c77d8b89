/*
 * Renders a custom barcode by packing the request's text and type into a payload with a fixed
 * column count. The barcode generator then writes the image into the target stream.
 */
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Barcodes.Generation;
using MediatR;

namespace WelroMex.MVC.Pages.CustomBarcode.Requests.Handlers
{
    public class GenerateCustomBarImageRequestHandler : IRequestHandler<GenerateCustomBarcodeImageRequest>
    {
        private IBarcodeGenerator _barcodeGenerator;

        public GenerateCustomBarImageRequestHandler(IBarcodeGenerator barcodeGenerator)
        {
            _barcodeGenerator = barcodeGenerator;
        }

        public async Task<Unit> Handle(GenerateCustomBarcodeImageRequest request, CancellationToken cancellationToken)
        {
            var payload = new BarcodePayload()
            {
                Type = request.Type,
                Columns = 8,
                Text = request.Data
            };

            // The stream is neither rewound nor disposed here; positioning and disposal stay with
            // the caller.
            await _barcodeGenerator.Generate(payload, request.Target);

            return Unit.Value;
        }
    }
}
