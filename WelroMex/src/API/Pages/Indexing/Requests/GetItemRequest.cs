/*
 * Request for one item's detail by string id, with optional inclusion flags.
 */
using PriraTor.WebApps.Indexing.Domain.Processor;
using WelroMex.API.Pages.Indexing.Models;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetItemRequest : IRequest<ItemDetail>
    {
        public string ItemId { get; }
        
        /// <summary>
        /// Nullable, so a caller can leave history inclusion unspecified instead of false;
        /// AllowIndexed below defaults to false.
        /// </summary>
        public bool? IncludeHistory { get; set; }
        
        public bool? IncludeMetadata { get; set; }

        public bool AllowIndexed { get; set; }
        
        public GetItemRequest(string itemId)
        {
            ItemId = itemId;
        }
    }
}
