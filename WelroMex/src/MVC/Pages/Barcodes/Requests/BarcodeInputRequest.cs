/*
 * MediatR request that carries a coversheet page id and optional posted values, and is answered
 * with the fields model for the barcode input form.
 */
using System.Collections.Specialized;
using MediatR;
using WelroMex.Models.BCG;
using PriraTor.WebApps.Administration.Pages.Barcode;

namespace WelroMex.MVC.Pages.Barcodes.Requests
{
    public class BarcodeInputRequest: IRequest<BCGFieldsModel>
    {
        public string PageId { get; }

        public BarcodeInputRequest(string pageId)
        {
            PageId = pageId;
        }
        /// <summary>
        /// May stay null, and the handler then works from an empty metadata collection.
        /// </summary>
        public NameValueCollection Data { get; set; }
    }
}
