/*
 * Page of queue models with Limit, Offset and a Total count; the ints are 0 when never set.
 */
using WelroMex.API.Pages.Indexing.Models;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetQueuesResponse
    {
        public int Limit { get; set; }
        
        public int Offset { get; set; }
        
        public int Total { get; set; }
        
        public IndexingQueueModel[] Queues { get; set; }
    }
}
