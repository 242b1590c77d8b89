/*
 * Request to merge items into the item with the given Guid; MergeItemsValidator requires a
 * non-null Payload with non-empty Sources.
 */
using System;
using MediatR;

using System.Security.Principal;
using WelroMex.API.Pages.Indexing.Models;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class MergeItems : IRequest
    {
        public Guid ItemId { get; }

        public MergeItemsPayload Payload { get; }

        public MergeItems(Guid itemId, MergeItemsPayload payload)
        {
            ItemId = itemId;
            Payload = payload;
        }
    }
}
