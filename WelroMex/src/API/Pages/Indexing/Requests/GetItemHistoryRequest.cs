/*
 * Request for an item's history, keyed by the item's Guid.
 */
using System;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetItemHistoryRequest : IRequest<GetItemHistoryResponse>
    {
        public Guid ItemId { get; }

        public GetItemHistoryRequest(Guid itemId)
        {
            ItemId = itemId;
        }
    }
}
