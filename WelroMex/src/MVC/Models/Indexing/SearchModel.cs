/*
 * Names a page and a queue by string ids for a search.
 */
namespace WelroMex.MVC.Models.Indexing
{
    public class SearchModel
    {
        public string PageId { get; set; }
        public string QueueId { get; set; }
    }
}
