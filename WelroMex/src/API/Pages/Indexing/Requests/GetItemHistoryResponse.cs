/*
 * Response holding an item's history events and its namespace filters.
 */
using WelroMex.API.Shared.Files.Models;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetItemHistoryResponse
    {
        public System.Guid ItemId { get; set; }

        public string[] NamespaceFilters { get; set; }

        /// <summary>
        /// Starts as an empty array, so readers get an empty array rather than null unless it is
        /// replaced.
        /// </summary>
        public HistoryEvent[] Events { get; set; } = new HistoryEvent[0];
    }
}
