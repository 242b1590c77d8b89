using System;
using System.Security.Principal;
using PriraTor.WebApps.Util;

namespace PriraTor.WebApps.Administration.Pages.Indexing
{
    /// <summary>
    /// A queue type of which each user gets a queue of their own, named after the user.
    /// </summary>
    public class PersonalQueueType : IQueueType
    {
        public const string Type = "personal";

        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool Deleted { get; set; }

        public bool Default { get; set; }

        /// <summary>
        /// The name of the user's own queue: the user id, else the user name.
        /// </summary>
        public static string GetQueueForUser(IPrincipal user) => user?.GetUserId() ?? user?.Identity?.Name;
    }

    /// <summary>
    /// A queue type whose queues all permitted users share; its first queue is named "default".
    /// </summary>
    public class SharedQueueType : IQueueType
    {
        public const string Type = "shared";

        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool Deleted { get; set; }

        public bool Default { get; set; }
    }
}
