/*
 * Immutable request asking for a coversheet PDF built from posted values, an optional barcode type
 * and the page id, to be written into a stream the caller supplies.
 */
using System.Collections.Specialized;
using System.IO;
using MediatR;

namespace WelroMex.MVC.Pages.Barcodes.Requests
{
    public class GeneratePdfRequest: IRequest
    {
        /// <summary>
        /// The handler writes into this stream without disposing it, so the caller keeps ownership.
        /// </summary>
        public Stream Target { get; }
        public NameValueCollection Data { get; }
        public string BarcodeType { get; }
        public string PageId { get; }

        public GeneratePdfRequest(Stream target, NameValueCollection data, string barcodeType, string pageId)
        {
            Target = target;
            Data = data;
            BarcodeType = barcodeType;
            PageId = pageId;
        }
    }
}
