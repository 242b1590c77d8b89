/*
 * A request and response pair for turning a posted coversheet form into display-ready values. The
 * request holds the page id and the raw form, and the response returns the relabelled values, the
 * page's output format and its id.
 */
using System.Collections.Specialized;
using MediatR;
using PriraTor.WebApps.Administration.Pages.Barcode;

namespace WelroMex.MVC.Pages.Barcodes.Requests
{
    public class CreateBarcodeFromFormRequest: IRequest<CreateBarcodeFromFormResponse>
    {
        public string PageId { get; }
        
        public NameValueCollection Form { get; }

        public string BarcodeType { get; set; }

        public CreateBarcodeFromFormRequest(string pageId, NameValueCollection form)
        {
            PageId = pageId;
            Form = form;
        }
    }

    public class CreateBarcodeFromFormResponse
    {
        /// <summary>
        /// Keyed by field display names rather than form keys wherever the posted key matches a
        /// page field.
        /// </summary>
        public NameValueCollection Values { get; set; }
        public OutputFormat Output { get; set; }
        public string PageId { get; set; }
    }
}
