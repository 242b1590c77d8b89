using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Routing;
using WelroMex.API;
using WelroMex.MVC.Pages.Indexing.Requests;
using PriraTor.WebApps.Indexing.Domain.Commands.PreProcessor;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.ReadModel.PreProcessing;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace WelroMex.API.PreProcessing.Handlers
{
    public class SkipPreProcessorHandler : IRequestHandler<SkipPreProcessorRequest, (string collectionId, string queueId)>
    {
        private readonly IndexingReadContext _readModel;
        private readonly IMediator _mediator;
        private readonly IPageManagementService _pageManagement;
        private readonly IPermissionsService _authz;

        public SkipPreProcessorHandler(IndexingReadContext readModel,
                                       IMediator mediator,
                                       IPageManagementService pageManagement,
                                       IPermissionsService authz)
        {
            _readModel = readModel;
            _mediator = mediator;
            _pageManagement = pageManagement;
            _authz = authz;
        }

        /// <summary>
        /// Returns the page id and queue id of the processor's item, so the caller can build a
        /// route back to that queue.
        /// </summary>
        public async Task<(string collectionId, string queueId)> Handle(SkipPreProcessorRequest request,
                                                                               CancellationToken cancellationToken)
        {
            // Projects only the fields needed for authorization and the response, rather than
            // loading the full entity with its item and queue.
            var preProcessor = await _readModel.PreProcessors
                .Select(p => new
                {
                    Id = p.Id,
                    Status = p.Status,
                    Queue = p.Item.Queue.Id,
                    QueueType = p.Item.Queue.TypeId
                })
                .FirstOrDefaultAsync(arg => arg.Id == request.ProcessorId, cancellationToken);

            if (preProcessor == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            // FirstOrDefault leaves page null when no indexing page serves this queue type, and
            // page.Id below then throws.
            var page = _pageManagement.GetPages()
                .OfType<IIndexingPage>()
                .FirstOrDefault(p => p.QueueTypes.Any(t => t.Id == preProcessor.QueueType));

            // Rights are checked against the page owning the queue type, and must pass before the
            // skip command is sent, because the skip is not undone.
            if (!_authz.Authorize(request.User,
                                  IndexingResource.ForPage(page.Id),
                                  "http://webapps.prirator.com/authorization/operations/indexing/page#manage"))
                throw new HttpResponseException(HttpStatusCode.Unauthorized);

            await _mediator.Send(new SkipPreProcessorCommand(request.ProcessorId), cancellationToken);
            
            // The queue id is formatted as a string to match the tuple's element types.
            return (page.Id, preProcessor.Queue.ToString());
        }
    }
}
