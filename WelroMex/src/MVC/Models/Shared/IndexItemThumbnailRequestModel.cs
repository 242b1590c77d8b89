/*
 * Request model for an item's thumbnail. Unlike the detail model, it keeps the whole item, and no
 * argument is checked.
 */
using WelroMex.New_Core.Interfaces.Types;

namespace WelroMex.MVC.Models.Shared
{
    public class IndexItemThumbnailRequestModel
    {
        public IIndexingItem Item { get; }
        public string PageId { get; }
        public string QueueId { get; }

        public IndexItemThumbnailRequestModel(IIndexingItem item, string pageId, string queueId)
        {
            Item = item;
            PageId = pageId;
            QueueId = queueId;
        }
    }
}
