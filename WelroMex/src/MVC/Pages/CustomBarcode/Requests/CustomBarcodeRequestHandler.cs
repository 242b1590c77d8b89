/*
 * Builds the custom barcode page model by loading the page and copying the request's barcode type
 * and text through unchanged. The page's supported barcode types are listed for selection, and the
 * page name becomes the title.
 */
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Barcode;
using WelroMex.MVC.Pages.CustomBarcode.Models;
using MediatR;

namespace WelroMex.MVC.Pages.CustomBarcode.Requests
{
    public class CustomBarcodeRequestHandler: IRequestHandler<CustomBarcodeRequest, CustomBarcodeModel>
    {
        private readonly IPageManagementService _pageManagement;

        public CustomBarcodeRequestHandler(IPageManagementService pageManagement)
        {
            _pageManagement = pageManagement;
        }

        /// <summary>
        /// Marked async but awaits nothing, so the returned task is already complete.
        /// </summary>
        public async Task<CustomBarcodeModel> Handle(CustomBarcodeRequest request, CancellationToken cancellationToken)
        {
            var page = getPage(request.PageId);

            return new CustomBarcodeModel()
            {
                BarcodeText = request.BarcodeText,
                BarcodeType = request.BarcodeType,
                SupportedBarcodes = getSupportedBarcodes(page),
                Title = page.Name
            };
        }

        /// <summary>
        /// Each supported type becomes both key and value; for example, Code128 gives
        /// Code128=Code128. Add appends, so a type listed twice gives one key whose value reads
        /// back as "Code128,Code128".
        /// </summary>
        private NameValueCollection getSupportedBarcodes(ICustomBarcodePage page)
        {
            var supportedBarcodes = new NameValueCollection();
            foreach (var supportedType in page.SupportedBarcodes)
            {
                supportedBarcodes.Add(supportedType, supportedType);
            }
            return supportedBarcodes;
        }

        private ICustomBarcodePage getPage(string pageId)
        {
            return _pageManagement.GetPage<ICustomBarcodePage>(pageId);
        }
    }
}
