/*
 * Immutable message for creating a form: page id, posted session payload and the caller's
 * principal, which the handler authorizes before anything is created.
 */
using System.Security.Principal;
using WelroMex.API.Pages.Forms.Management.Models;
using MediatR;

namespace WelroMex.API.Pages.Forms.Management.Requests
{
    public class CreateFormRequest : IRequest<CreateFormResponse>
    {
        public string PageId { get; }
        public CreateSessionPayload Payload { get; }
        public IPrincipal User { get; }


        public CreateFormRequest(string pageId, CreateSessionPayload payload, IPrincipal user)
        {
            PageId = pageId;
            Payload = payload;
            User = user;
        }
    }
}
