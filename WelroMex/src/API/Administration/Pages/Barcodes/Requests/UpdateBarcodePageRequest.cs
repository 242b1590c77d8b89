/*
 * MediatR request carrying the identifier of a barcodes page and the page model to update it with;
 * it returns no response value.
 */
using WelroMex.API.Administration.Pages.Barcodes.Models;
using MediatR;

namespace WelroMex.API.Administration.Pages.Barcodes.Requests
{
    internal class UpdateBarcodePageRequest : IRequest
    {
        public string Id { get; }
        public BarcodesPage Page { get; }

        public UpdateBarcodePageRequest(string id, BarcodesPage page)
        {
            Id = id;
            Page = page;
        }
    }
}
