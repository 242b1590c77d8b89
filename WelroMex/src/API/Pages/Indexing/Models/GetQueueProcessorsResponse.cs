/*
 * Returns an array of item processors together with Total, Limit and Offset values for paging the
 * listing.
 */
using PriraTor.WebApps.API.Contracts.Shared;
using PriraTor.WebApps.Indexing.ReadModel;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class GetQueueProcessorsResponse
    {
        public long Total { get; set; }
        public long Limit { get; set; }
        public long Offset { get; set; }
        public ItemProcessor[] Processors { get; set; }
    }
}
