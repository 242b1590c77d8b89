/*
 * MediatR request that looks up one barcodes page by its identifier and returns it as the API
 * model.
 */
using WelroMex.API.Administration.Pages.Barcodes.Models;
using MediatR;

namespace WelroMex.API.Administration.Pages.Barcodes.Requests
{
    internal class GetBarcodesPageRequest : IRequest<BarcodesPage>
    {
        public string Id { get; }

        public GetBarcodesPageRequest(string id)
        {
            Id = id;
        }
    }
}
