/*
 * Query options for listing a queue's items. Limit and Offset are nullable, so an omitted value
 * stays distinct from zero, while both include flags default to false.
 */
using WelroMex.API.Pages.Indexing.Models;
using Newtonsoft.Json;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetItemsInQueueRequestParameters
    {
        public int? Limit { get; set; }
        
        public int? Offset { get; set; }
        
        public bool IncludeHistory { get; set; }
        
        public bool IncludeMetadata { get; set; }

        public string Filter { get; set; }
        
        public string Sort { get; set; }
    }
}
