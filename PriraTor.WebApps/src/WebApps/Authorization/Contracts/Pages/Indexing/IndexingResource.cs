using System;

namespace PriraTor.WebApps.Authorization.Contracts.Pages.Indexing
{
    /// <summary>
    /// Resource URIs of indexing pages, their queue types and queues. The site's permission
    /// executors read the id back from the text after '#'.
    /// </summary>
    public static class IndexingResource
    {
        private const string Base = "http://webapps.prirator.com/resource/indexing/";

        public static string ForPage(string pageId)
        {
            return Base + "page#" + pageId;
        }

        public static string ForQueueType(Guid queueTypeId)
        {
            return Base + "queueType#" + queueTypeId;
        }

        public static string ForQueue(Guid queueId)
        {
            return Base + "queue#" + queueId;
        }
    }
}
