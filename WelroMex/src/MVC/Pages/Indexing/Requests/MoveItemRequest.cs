using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Web.Http;
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.Services;
using WelroMex.Models.RIA;
using MediatR;

namespace WelroMex.MVC.Pages.Indexing.Requests
{
    /// <summary>
    /// Move request for one item. The form collection is passed through unparsed.
    /// </summary>
    public class MoveItemRequest : IRequest<string>
    {
        public MoveItemRequest(string itemId, NameValueCollection formCollection, IPrincipal user)
        {
            // A malformed id throws ArgumentException here, so a constructed request always has a
            // valid ItemId.
            ItemId = parseItemId(itemId);
            Collection = formCollection;
            User = user;
        }

        public Guid ItemId { get; }
        public NameValueCollection Collection { get; }
        public IPrincipal User { get; }
        
        public string Filter { get; }
        /// <summary>
        /// When an item is Moved from a queue then we record that queue's ID. Otherwise, we use the items current queue ID.
        /// Moving an item from a non-queue (e.g. quick search) context will always use the item's actual queue ID.
        /// </summary>
        public Guid? SourceQueueId { get; set; }

        /// <summary>
        /// Same rule as MergeItemsRequest: null, empty or malformed ids are rejected with
        /// ArgumentException.
        /// </summary>
        private Guid parseItemId(string itemId)
        {
            var parseResult = Guid.TryParse(itemId, out Guid parsedItemId);

            if (!parseResult)
            {
                throw new ArgumentException("itemId", "Cannot parse id {itemId}");
            }

            return parsedItemId;
        }
    }
}
