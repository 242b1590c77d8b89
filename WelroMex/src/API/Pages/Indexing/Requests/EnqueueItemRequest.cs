/*
 * Request to enqueue an item by its Guid id, so no string parsing is needed.
 */
using System;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class EnqueueItemRequest : IRequest<Unit>
    {
        public Guid ItemId { get; }

        public EnqueueItemRequest(Guid itemId)
        {
            ItemId = itemId;
        }
    }
}
