using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PriraTor.WebApps.Administration.Infrastructure.Models.Shared;
using PriraTor.WebApps.Administration.Pages.Indexing;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Indexing
{
    /// <summary>
    /// A queue (type) configured on an indexing page. Removed queues stay stored, flagged Deleted.
    /// </summary>
    [XmlInclude(typeof(SharedQueue))]
    [XmlInclude(typeof(PersonalQueue))]
    public abstract class QueueBase : IQueueType
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool Deleted { get; set; }

        /// <summary>
        /// New work of the page goes to a queue of this type.
        /// </summary>
        public bool Default { get; set; }

        public List<Permission> Permissions { get; set; } = new List<Permission>();
    }

    /// <summary>
    /// One queue seen by every permitted user.
    /// </summary>
    public class SharedQueue : QueueBase
    {
    }

    /// <summary>
    /// A queue of this type is made for each user.
    /// </summary>
    public class PersonalQueue : QueueBase
    {
    }
}
