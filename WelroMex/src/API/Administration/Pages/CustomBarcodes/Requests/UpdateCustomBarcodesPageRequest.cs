/*
 * MediatR request with no result that pairs a target page id with new page content; the id and
 * page.Id are held as separate values.
 */
using WelroMex.API.Administration.Pages.CustomBarcodes.Models;
using MediatR;

namespace WelroMex.API.Administration.Pages.CustomBarcodes.Requests
{
    internal class UpdateCustomBarcodesPageRequest : IRequest
    {
        public UpdateCustomBarcodesPageRequest(string id, CustomBarcodesPage page)
        {
            Id = id;
            Page = page;
        }

        public string Id { get; }
        public CustomBarcodesPage Page { get; }
    }
}
