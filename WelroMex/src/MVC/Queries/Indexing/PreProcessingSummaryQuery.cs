/*
 * Holds the inputs of a MediatR request for a pre-processing summary: page id, caller, optional
 * processor id and paging values, and a queue id parsed from text.
 */
using System;
using System.Security.Principal;
using MediatR;

namespace WelroMex.MVC.Queries.Indexing
{
    public class PreProcessingSummaryQuery : IRequest<WelroMex.MVC.Models.Indexing.PreProcessingSummary>
    {
        public Guid? QueueId { get; }
        public string PageId { get; }
        public IPrincipal User { get; }
        public string PreProcessorId { get; set; }
        public int? Take { get; set; }
        public int? Skip { get; set; }

        public PreProcessingSummaryQuery(string pageId, string queueId, IPrincipal user)
        {
            PageId = pageId;
            User = user;
            // An empty queue id or the literal "default" leaves QueueId null; any other text must
            // parse as a Guid, or the constructor throws ArgumentException.
            if (!string.IsNullOrEmpty(queueId) && !(queueId == "default"))
            {
                if (!Guid.TryParse(queueId, out var queueGuid))
                    throw new ArgumentException("guid");
                QueueId = queueGuid;
            }
            else
            {
                QueueId = null;
            }
        }
    }
}
