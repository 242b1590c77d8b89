/*
 * Carries a page id plus queue and item ids for a MediatR request answered with a URL string. The
 * constructor parses both ids as GUIDs and throws if either is malformed.
 */
using System;
using MediatR;

namespace WelroMex.Application.Pages.Indexing.Queries
{

       public class GetItemHistoryRedirectQuery : IRequest<string>
        {
                public string PageId { get; }

                public Guid QueueId { get; }

                public Guid ItemId { get; }

                public GetItemHistoryRedirectQuery(string pageId, string queueId, string itemId)
                {
                        PageId = pageId;
                        QueueId = Guid.Parse(queueId);
                        ItemId = Guid.Parse(itemId);
                }
        }
}
