using System;
using System.Collections.Specialized;
using System.Security.Principal;
using MediatR;

namespace WelroMex.MVC.Pages.Indexing.Requests
{
    public class SaveItemRequest : IRequest<string>
    {
        /// <summary>
        /// ItemId arrives as a Guid, so no parsing happens here, unlike MoveItemRequest.
        /// </summary>
        public SaveItemRequest(Guid itemId, NameValueCollection formCollection, IPrincipal user, string filter = null)
        {
            ItemId = itemId;
            Collection = formCollection;
            User = user;
            Filter = filter;
        }

        public Guid ItemId { get; }
        public NameValueCollection Collection { get; }
        public IPrincipal User { get; }
        /// <summary>
        /// When an item is saved from a queue then we record that queue's ID. Otherwise, we use the items current queue ID.
        /// Saving an item from a non-queue (e.g. quick search) context will always use the item's actual queue ID.
        /// </summary>
        public Guid? SourceQueueId { get; }
        /// <summary>
        /// Filter defaults to null and can be changed after construction.
        /// </summary>
        public string Filter { get; set; }
    }
}
