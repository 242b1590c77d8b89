using System;

namespace WelroMex.New_Business.Services
{
    /// <summary>
    /// Represents an upload task event repository object.
    /// </summary>
    public class UploadTaskEventDTO
    {
        /// <summary>
        /// Gets the internal id of the event entity.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets the id of the upload task the event belongs to.
        /// </summary>
        public string TaskId { get; set; }

        /// <summary>
        /// Gets the type of the upload task event.
        /// </summary>
        public string EventType { get; set; }
        
        /// <summary>
        /// Gets the timestamp of the event.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets the optional, additional metadata associated with the event.
        /// </summary>
        public string Metadata { get; set; }
    }
}
