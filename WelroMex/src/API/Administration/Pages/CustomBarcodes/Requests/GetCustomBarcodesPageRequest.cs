using WelroMex.API.Administration.Pages.CustomBarcodes.Models;
using MediatR;

namespace WelroMex.API.Administration.Pages.CustomBarcodes.Requests
{
    /// <summary>
    /// MediatR query for the custom barcode page with this Id; answered 404 when there is none.
    /// </summary>
    internal class GetCustomBarcodesPageRequest : IRequest<CustomBarcodesPage>
    {
        public GetCustomBarcodesPageRequest(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
