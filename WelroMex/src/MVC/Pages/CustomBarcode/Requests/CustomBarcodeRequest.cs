/*
 * Request for the custom barcode page model. The page id is fixed at construction, while the
 * selected type and text are settable and echoed back by the handler.
 */
using WelroMex.MVC.Pages.CustomBarcode.Models;
using MediatR;

namespace WelroMex.MVC.Pages.CustomBarcode.Requests
{
    public class CustomBarcodeRequest: IRequest<CustomBarcodeModel>
    {
        public string PageId { get; }

        public string BarcodeType { get; set; }

        public string BarcodeText { get; set; }

        public CustomBarcodeRequest(string pageId)
        {
            PageId = pageId;
        }
    }
}
