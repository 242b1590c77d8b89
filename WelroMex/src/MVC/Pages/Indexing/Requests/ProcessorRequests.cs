/*
 * Two MediatR requests about pre-processors, each answered with a (pageId, queueId) pair.
 * SkipPreProcessorRequest carries the processor id and the acting user. RemovePreProcessorRequest
 * takes a processor id but stores nothing.
 */
using System;
using System.Security.Principal;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Queries;
using WelroMex.MVC.Pages.Indexing.Models;
using WelroMex.MVC.Pages.Indexing.Models.Actions;
using MediatR;

namespace WelroMex.MVC.Pages.Indexing.Requests
{
    public class RemovePreProcessorRequest : IRequest<(string pageId, string queueId)>
    {
        public RemovePreProcessorRequest(Guid processorId)
        {
        }
    }

    /// <summary>
    /// Both requests resolve to the page id and queue id of the processor's item.
    /// </summary>
    public class SkipPreProcessorRequest : IRequest<(string pageId, string queueId)>
    {
        public Guid ProcessorId { get; }
        public IPrincipal User { get; }

        public SkipPreProcessorRequest(Guid processorId, IPrincipal user)
        {
            ProcessorId = processorId;
            User = user;
        }
    }
}
