/*
 * Filters for listing queue processors: an optional time window, paging as nullable longs, and a
 * set of processor statuses.
 */
using System;
using PriraTor.WebApps.Indexing.Domain.Processor;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetQueueProcessorsRequestParameters
    {
        public DateTimeOffset? After { get; set; }

        public DateTimeOffset? Before { get; set; }

        public long? Limit { get; set; }

        public long? Offset { get; set; }

        public ProcessorStatus[] Status { get; set; }
    }
}
