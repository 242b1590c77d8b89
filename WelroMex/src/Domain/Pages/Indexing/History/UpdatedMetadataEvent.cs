/*
 * History event recording a metadata update under the "UpdatedMetadata" type with the acting user.
 */
using PriraTor.WebApps.Metadata;

namespace WelroMex.Domain.Pages.Indexing.History
{
    internal class UpdatedMetadataEvent : HistoryEvent
    {
        public UpdatedMetadataEvent(string user, IMetadataCollection metadata)
            : base("UpdatedMetadata", user)
        { }
    }
}
