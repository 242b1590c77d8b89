/*
 * Request model for an item's details that keeps only the item's Id, together with the page and
 * queue ids.
 */
using WelroMex.New_Core.Interfaces.Types;

namespace WelroMex.MVC.Models.Shared
{
    public class IndexItemDetailRequestModel
    {
        /// <summary>
        /// item must not be null, because its Id is read here.
        /// </summary>
        public IndexItemDetailRequestModel(IIndexingItem item, string pageId, string queueId)
        {
            FileId = item.Id;
            PageId = pageId;
            QueueId = queueId;
        }

        public string QueueId { get; }

        public string FileId { get; }

        public string PageId { get; }
    }
}
