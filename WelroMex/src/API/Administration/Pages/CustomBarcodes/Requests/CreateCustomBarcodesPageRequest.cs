/*
 * MediatR request with no result that carries a page to create, so callers must read the page back
 * separately.
 */
using WelroMex.API.Administration.Pages.CustomBarcodes.Models;
using MediatR;

namespace WelroMex.API.Administration.Pages.CustomBarcodes.Requests
{
    internal class CreateCustomBarcodesPageRequest : IRequest
    {
        public CreateCustomBarcodesPageRequest(CustomBarcodesPage page)
        {
            Page = page;
        }

        public CustomBarcodesPage Page { get; }
    }
}
