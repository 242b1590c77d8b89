/*
 * Request for an item's thumbnail as a file response for a given user; Size stays null unless set.
 */
using WelroMex.API.Shared.Models;
using MediatR;
using System.Security.Principal;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetThumbnailRequest : IRequest<FileResponse>
    {
        public string ItemId { get; }

        public string Size { get; set; }

        public IPrincipal User { get; }

        public GetThumbnailRequest(string itemId, IPrincipal user)
        {
            ItemId = itemId;
            User = user;
        }
    }
}
