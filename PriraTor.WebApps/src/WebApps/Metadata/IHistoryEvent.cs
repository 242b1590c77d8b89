using NodaTime;

namespace PriraTor.WebApps.Metadata
{
    /// <summary>
    /// One entry of an item's history: what happened (Type), when, by whom, with any details as
    /// metadata.
    /// </summary>
    public interface IHistoryEvent
    {
        string Type { get; }

        Instant Timestamp { get; }

        string User { get; }

        IMetadataCollection Metadata { get; }
    }
}
