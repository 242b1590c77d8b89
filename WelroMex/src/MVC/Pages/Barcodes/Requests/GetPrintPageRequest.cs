/*
 * Immutable request for the printable coversheet view of a page. When Data is null, the handler
 * returns only the page name and title, with no barcode.
 */
using System.Collections.Specialized;
using WelroMex.Models.BCG;
using MediatR;

namespace WelroMex.MVC.Pages.Barcodes.Requests
{
    public class GetPrintPageRequest: IRequest<BCGPrintModel>
    {
        public GetPrintPageRequest(NameValueCollection data, string pageId, string barcodeType)
        {
            Data = data;
            PageId = pageId;
            BarcodeType = barcodeType;
        }

        public NameValueCollection Data { get; }
        public string PageId { get; }
        public string BarcodeType { get; }
    }
}
