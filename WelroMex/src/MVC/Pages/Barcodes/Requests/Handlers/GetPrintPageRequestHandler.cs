/*
 * Builds the printable coversheet model. The page supplies the name and title, and when posted
 * values exist they are stored on the model alongside a barcode image. The image is generated by
 * the coversheet service into a memory stream, then encoded as a string with ToHTMLBase64, so the
 * model carries it as text.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using PriraTor.WebApps.Barcodes.Apps.Coversheet;
using PriraTor.WebApps.Metadata;
using WelroMex.MVC.Helpers;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Barcode;
using PriraTor.WebApps.Util.Encoding;
using WelroMex.Models.BCG;
using MediatR;

namespace WelroMex.MVC.Pages.Barcodes.Requests.Handlers
{
    public class GetPrintPageRequestHandler: IRequestHandler<GetPrintPageRequest, BCGPrintModel>
    {
        private readonly IPageManagementService _pageService;
        private readonly IBarcodeCoversheetService _barcodeService;
        private readonly EncodingHelper _encodingHelper;

        public GetPrintPageRequestHandler(IPageManagementService pageService, UrlHelper url, IBarcodeCoversheetService barcodeService, 
            EncodingHelper encodingHelper)
        {
            _pageService = pageService;
            _barcodeService = barcodeService;
            _encodingHelper = encodingHelper;
        }

        public async Task<BCGPrintModel> Handle(GetPrintPageRequest request, CancellationToken cancellationToken)
        {
            var coversheetPage = _pageService.GetPage<IBarcodeCoversheetPage>(request.PageId);

            var model = new BCGPrintModel()
            {
                PageName = coversheetPage.Name,
                CoversheetTitle = coversheetPage.Title
            };

            // With no posted data, the model has only the name and title: Values and Barcode stay
            // at their defaults and no barcode is generated.
            if (request.Data == null)
            {
                return model;
            }

            model.Values = request.Data;
            // Uses the Id of the page the service returned rather than request.PageId.
            model.Barcode = await renderBarcode(coversheetPage.Id, request.Data, request.BarcodeType);
            return model;
        }

        private async Task<string> renderBarcode(string pageId, NameValueCollection data, string barcodeType = null)
        {
            var metadata = NameValueMetadataParser.Parse(data);

            // The stream lives only for this call. ToArray copies its bytes before disposal, so
            // the returned string does not depend on the stream.
            using (var ms = new MemoryStream())
            {
                // barcodeType may be null and is handed to the service unchanged.
                await _barcodeService.GenerateBarcode(pageId, metadata, ms, barcodeType);

                return _encodingHelper.ToHTMLBase64(ms.ToArray());
            }
        }
    }
}
