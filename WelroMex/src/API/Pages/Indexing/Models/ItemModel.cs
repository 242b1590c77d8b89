/*
 * Pairs an item's string id and name with its metadata entries.
 */
using PriraTor.WebApps.API.Contracts.Shared.Metadata;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class ItemModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public MetadataItemModel[] Metadata { get; set; }
    }
}
