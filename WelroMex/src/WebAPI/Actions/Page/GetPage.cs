/*
 * MediatR request for a page's details, carrying the URL name to match and the user to authorise.
 */
using WelroMex.API.Pages.Models;
using MediatR;
using System.Security.Principal;

namespace WelroMex.WebAPI.Actions.Page
{
    public class GetPage : IRequest<PageDetail>
    {
        public string Id { get; }
        public IPrincipal User { get; }

        public GetPage(string id, IPrincipal user)
        {
            this.Id = id;
            this.User = user;
        }
    }
}
