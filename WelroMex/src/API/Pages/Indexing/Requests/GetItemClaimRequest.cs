/*
 * Request for the claim held on an item, identified by its string id.
 */
using MediatR;
using WelroMex.API.Pages.Indexing.Models;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetItemClaimRequest : IRequest<Claim>
    {
        public string ItemId { get; }

        public GetItemClaimRequest(string itemId)
        {
            ItemId = itemId;
        }
    }
}
