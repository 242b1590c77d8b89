/*
 * Immutable history event whose metadata is never null.
 */
using Newtonsoft.Json;
using NodaTime;
using PriraTor.WebApps.Metadata.Values;

namespace PriraTor.WebApps.Metadata
{
    public class HistoryEntry : IHistoryEvent
    {
        /// <summary>
        /// Stamped with the current time; a null metadata collection becomes an empty one.
        /// </summary>
        public HistoryEntry(string type, string user, IMetadataCollection metadata = null)
            : this(type, user, SystemClock.Instance.GetCurrentInstant(), metadata)
        {
        }

        /// <summary>
        /// Json.NET builds entries through this constructor, so a deserialised entry keeps its
        /// stored timestamp instead of getting the current time.
        /// </summary>
        [JsonConstructor]
        public HistoryEntry(string type, string user, Instant timestamp, IMetadataCollection metadata = null)
        {
            Type = type;
            User = user;
            Timestamp = timestamp;
            // Replacing null with an empty collection lets readers enumerate Metadata without a
            // null check.
            Metadata = metadata ?? new MetadataCollection();
        }

        public string Type { get; }

        public Instant Timestamp { get; }

        public string User { get; }

        public IMetadataCollection Metadata { get; }
    }
}
