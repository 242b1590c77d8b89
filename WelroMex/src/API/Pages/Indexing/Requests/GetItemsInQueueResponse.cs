/*
 * Page of item details with its paging values and a Count; the ints are 0 when never set.
 */
using WelroMex.API.Pages.Indexing.Models;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetItemsInQueueResponse
    {
        public int Limit { get; set; }
        
        public int Offset { get; set; }
        
        public int Count { get; set; }
        
        public ItemDetail[] Items { get; set; }
    }
}
