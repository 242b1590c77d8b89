/*
 * Constant operation URIs for indexing pages, queue types and queues, grouped by the kind of
 * resource they apply to.
 */
namespace PriraTor.WebApps.Authorization.Contracts.Pages.Indexing
{
    /// <summary>
    /// Operation URIs on indexing resources.
    /// </summary>
    public static class IndexingOperations
    {
        /// <summary>
        /// Each operation appends its resource kind and then the action after '#', as in
        /// "queue#suspend".
        /// </summary>
        private const string Base = "http://webapps.prirator.com/authorization/operations/indexing/";

        public static class Page
        {
            public const string View = Base + "page#view";
        }

        public static class QueueType
        {
            public const string View = Base + "queueType#view";
        }

        public static class Queue
        {
            public const string View = Base + "queue#view";

            public const string Suspend = Base + "queue#suspend";

            public const string Close = Base + "queue#close";
        }
    }
}
