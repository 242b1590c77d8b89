/*
 * Asks for one page of indexing quota pools. Expired chooses the expired or active set, Since
 * keeps pools that expire after it, and Skip and Take page the result.
 */
using System;
using WelroMex.API.Administration.Quota.Models;
using MediatR;

namespace WelroMex.API.Administration.Quota.Requests
{
    public class GetIndexingQuotaSummaryRequest : IRequest<IndexingPoolSummary[]>
    {
        public bool Expired { get; set; }
        public DateTimeOffset? Since { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
    }
}
