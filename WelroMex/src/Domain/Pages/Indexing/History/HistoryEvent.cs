using NodaTime;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;

namespace WelroMex.Domain.Pages.Indexing.History
{
    /// <summary>
    /// Base of the indexing history entries: its type name and user, stamped with the current time.
    /// </summary>
    internal abstract class HistoryEvent : IHistoryEvent
    {
        protected HistoryEvent(string type, string user)
        {
            Type = type;
            User = user;
        }

        public string Type { get; }

        public Instant Timestamp { get; } = SystemClock.Instance.GetCurrentInstant();

        public string User { get; }

        public IMetadataCollection Metadata { get; } = new MetadataCollection();
    }
}
