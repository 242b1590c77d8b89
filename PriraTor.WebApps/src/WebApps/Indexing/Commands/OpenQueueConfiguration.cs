using System;
using PriraTor.WebApps.Administration.Pages.Indexing;

namespace PriraTor.WebApps.Indexing.Commands
{
    /// <summary>
    /// What a new queue is opened as: its queue type and its name.
    /// </summary>
    public abstract class OpenQueueConfiguration
    {
        protected OpenQueueConfiguration(IQueueType type, string name)
        {
            QueueTypeId = type?.Id ?? throw new ArgumentNullException(nameof(type));
            Name = name;
        }

        public Guid QueueTypeId { get; }

        public string Name { get; }
    }

    /// <summary>
    /// A queue of a personal queue type, named after its user.
    /// </summary>
    public class OpenPersonalQueueConfiguration : OpenQueueConfiguration
    {
        public OpenPersonalQueueConfiguration(IQueueType type, string name) : base(type, name)
        {
        }
    }

    /// <summary>
    /// A queue of a shared queue type; its first queue is named "default".
    /// </summary>
    public class OpenSharedQueueConfiguration : OpenQueueConfiguration
    {
        public OpenSharedQueueConfiguration(IQueueType type, string name) : base(type, name)
        {
        }
    }
}
