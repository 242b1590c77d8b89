/*
 * Request to claim one indexing item for a user; ItemId stays a string and Locking is false unless
 * set.
 */
using System.Security.Principal;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class ClaimItemRequest : IRequest
    {
        public string ItemId { get; }

        public bool Locking { get; set; }

        public IPrincipal User { get; }

        public ClaimItemRequest(string itemId, IPrincipal user)
        {
            ItemId = itemId;
            User = user;
        }
    }
}
