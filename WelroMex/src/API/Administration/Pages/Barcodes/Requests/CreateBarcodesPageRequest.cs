/*
 * MediatR request carrying a barcodes page model to be created; it returns no response value.
 */
using MediatR;
using WelroMex.API.Administration.Pages.Barcodes.Models;

namespace WelroMex.API.Administration.Pages.Barcodes.Requests
{
    internal class CreateBarcodesPageRequest : IRequest
    {
        public BarcodesPage Page { get; }

        public CreateBarcodesPageRequest(BarcodesPage page)
        {
            Page = page;
        }
    }
}
