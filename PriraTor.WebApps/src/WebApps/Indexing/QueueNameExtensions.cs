using System.Collections.Generic;
using System.Linq;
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
                case PersonalQueueType _:
                    return PersonalQueueType.Type;
                case SharedQueueType _:
                    return SharedQueueType.Type;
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
                case PersonalQueueType _:
                    return queue.Name ?? "";
                case SharedQueueType shared when queue.Name == Services.QueueService.DefaultQueueName:
                    return shared.Name ?? "";
                case SharedQueueType shared:
                    return $"{shared.Name} - {queue.Name}";
                default:
                    return "Unknown Queue";
            }
        }
    }
}
