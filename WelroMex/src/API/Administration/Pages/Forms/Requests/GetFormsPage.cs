/*
 * MediatR request for the FormsPage with the given id, handled by GetFormsPageRequestHandler.
 */
using WelroMex.API.Administration.Pages.Forms.Models;
using MediatR;

namespace WelroMex.API.Administration.Pages.Forms.Requests
{
    internal class GetFormsPage : IRequest<FormsPage>
    {
        public GetFormsPage(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
