using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;

namespace PriraTor.WebApps.Indexing
{
    public static class QueueNameExtensions
    {
        /// <summary>
        /// "personal", "shared" or "unknown".
        /// </summary>
        public static string ResolveType(this IQueueType type)
        {
            switch (type)
            {
                case PersonalQueue _:
                    return "personal";
                case SharedQueue _:
                    return "shared";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// A personal queue shows its own name; a shared queue "Type - Queue", or only the type's
        /// name for its "default" queue.
        /// </summary>
        public static string ResolveName(this QueueDto queue, IEnumerable<IQueueType> types)
        {
            var type = types?.FirstOrDefault(t => t.Id == queue.TypeId);
            switch (type)
            {
                case PersonalQueue _:
                    return queue.Name ?? "";
                case SharedQueue shared when queue.Name == "default":
                    return shared.Name ?? "";
                case SharedQueue shared:
                    return $"{shared.Name} - {queue.Name}";
                default:
                    return "Unknown Queue";
            }
        }
    }
}
