/*
 * Packs a page id and the calling principal into a MediatR request whose handler returns that
 * page's CssModel.
 */
using System.Security.Principal;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests
{
    public class GenerateCss : IRequest<CssModel>
    {
        public string Id { get; }

        public IPrincipal User { get; }

        public GenerateCss(string id, IPrincipal user)
        {
            Id = id;
            User = user;
        }
    }
}
