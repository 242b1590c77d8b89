using System;

namespace WelroMex.API.Pages.Indexing.Models
{
    /// <summary>
    /// Describes a queue type, including whether new items go to it by default.
    /// </summary>
    public class QueueTypeModel
    {
        /// <summary>
        ///     Queue type Id
        /// </summary>
        public Guid Id { get; set; }
        
        /// <summary>
        ///     Queue type name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Queue type
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        ///     Queue is a default create queue
        /// </summary>
        public bool Default { get; set; }
    }
}
