/*
 * Request for one item's detail model, addressed by page, queue and item ids and carrying the
 * requesting user.
 */
using System.Security.Principal;
using WelroMex.API.Pages.Indexing.Models;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetItemDetail : IRequest<ItemModel>
    {
        public string PageId { get; }
        
        public string QueueId { get; }

        public string ItemId { get; }

        public IPrincipal User { get; }

        /// <summary>
        /// The user comes first and all three ids are strings, so id arguments passed in the wrong
        /// order still compile.
        /// </summary>
        public GetItemDetail(IPrincipal user, string pageId, string queueId, string itemId)
        {
            PageId = pageId;
            QueueId = queueId;
            ItemId = itemId;
            User = user;
        }
    }
}
