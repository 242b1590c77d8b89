/*
 * Request to release an item's claim by string id; it carries no user.
 */
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class ReleaseClaimRequest : IRequest
    {
        public string ItemId { get; }

        public ReleaseClaimRequest(string itemId)
        {
            ItemId = itemId;
        }
    }
}
