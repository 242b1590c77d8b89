/*
 * Filters, sort and paging for listing queues, all of them optional.
 */
using System;
using WelroMex.API.Pages.Indexing.Models;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetQueuesRequestParameters
    {
        public Guid? TypeId { get; set; }
        
        public string  PageId { get; set; }
        
        public QueueStatus[] Status { get; set; }
        
        public string Sort { get; set; }
        
        /// <summary>
        /// The only property with a non-default starting value: true unless the caller sets it to
        /// false.
        /// </summary>
        public bool Empty { get; set; } = true;
        public string Name { get; set; }
        public bool FriendlyName { get; set; }
        public int? Limit { get; set; }
        public int? Offset { get; set; }
    }
}
