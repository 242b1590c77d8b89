/*
 * MediatR request to merge items, answered with a list of Guids. The constructor parses every item
 * id and the source id up front, so a malformed id fails when the request is built, before it is
 * sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using PriraTor.WebApps.Indexing.Queries;
using MediatR;

namespace WelroMex.MVC.Pages.Indexing.Requests
{
    public class MergeItemsRequest : IRequest<List<Guid>>
    {
        public MergeItemsRequest(string[] itemIds, string sourceItemId, IPrincipal user, string filter = null)
        {
            // Keeps the order of itemIds and does not remove duplicates. A null array makes ToList
            // throw ArgumentNullException.
            ItemIds = itemIds.ToList().Select(id => parseItemId(id)).ToList();
            SourceItemId = parseItemId(sourceItemId);
            User = user;
            Filter = filter;
        }

        public List<Guid> ItemIds { get; }
        public Guid SourceItemId { get; }
        public IPrincipal User { get; }
        public string Filter { get; set; }

        /// <summary>
        /// Any format Guid.TryParse accepts works, such as a Guid with or without braces. Null or
        /// an unparseable string raises ArgumentException.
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
