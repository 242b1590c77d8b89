/*
 * Mediator request asking for one uploads page by its Id, answered with an UploadsPage model.
 */
using MediatR;

using WelroMex.API.Administration.Pages.Uploads.Models;

namespace WelroMex.API.Administration.Pages.Uploads.Requests
{
    internal class GetUploadsPage : IRequest<UploadsPage>
    {
        public string Id { get; }

        public GetUploadsPage(string id)
        {
            Id = id;
        }
    }
}
