/*
 * Builds the details view of one indexing queue for a MediatR request. It loads the queue by id
 * from the indexing read context, then finds the indexing page whose queue types include the
 * queue's type. From these it assembles the queue's type and page, a count of unfinished items,
 * two permission flags for the current principal, and counts of active and failed pre-processors
 * and processors. The queue must be loaded first, because every later lookup and count is keyed on
 * its id, its type id or its tracked entry.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Serilog;
using WelroMex.API.Pages.Indexing.Models;
using WelroMex.API.Pages.Models;
using System.Security.Principal;
using PriraTor.WebApps.Administration.Pages.Indexing;
using ItemStatus = PriraTor.WebApps.Indexing.ReadModel.ItemStatus;


namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    public class GetQueueDetailsRequestHandler :
        IRequestHandler<GetQueueDetailsRequest, QueueDetails>
    {
        private readonly IndexingReadContext _readModel;
        private readonly IPageManagementService _pageService;
        private readonly IPermissionsService _authz;
        
        public GetQueueDetailsRequestHandler(IndexingReadContext readModel, IPageManagementService pageService,
            IPermissionsService authz)
        {
            _readModel = readModel;
            _pageService = pageService;
            _authz = authz;
        }

        public async Task<QueueDetails> Handle(GetQueueDetailsRequest request, CancellationToken cancellationToken)
        {
            // Guid.Parse throws a FormatException if QueueId is not a valid GUID, so a malformed
            // id never reaches the database.
            var queue = await _readModel.Queues
                .Where(q => q.Id == Guid.Parse(request.QueueId))
                .FirstOrDefaultAsync(cancellationToken);
            
            // Pages that do not implement IIndexingPage are skipped, and only the first page that
            // lists the queue's type is used.
            var page = _pageService.GetPages()
                .OfType<IIndexingPage>()
                .FirstOrDefault(p => p.QueueTypes.Any(t => t.Id == queue.TypeId));

            // The same type is looked up again on the chosen page; if that page lists it more than
            // once, the first entry wins.
            var type = page.QueueTypes.FirstOrDefault(t => t.Id == queue.TypeId);

            var details = new QueueDetails
            {
                Id = queue.Id,
                Name = queue.Name,
                Type = new QueueTypeModel
                {
                    Id = type.Id,
                    Name = type.Name,
                    Default = type.Default,
                    Type = getTypeName(type)
                },

                Page = new PageSummary
                {
                    Id = page.Id,
                    Name = page.Name,
                    Type = "RIA"
                },

                Items = await _readModel.Entry(queue)
                    .Collection(dto => dto.Items)
                    .Query()
                    .LongCountAsync(dto => dto.Status != ItemStatus.Completed, cancellationToken),
                CanSearch = _authz.Authorize(Thread.CurrentPrincipal, IndexingResource.ForPage(page.Id),
                    "http://webapps.prirator.com/authorization/operations/indexing/page#search"),
                CanOverview = _authz.Authorize(Thread.CurrentPrincipal, IndexingResource.ForPage(page.Id),
                    "http://webapps.prirator.com/authorization/operations/indexing/page#overview")
            };
                
            // Queued and Running pre-processors both count as Running, and Failed ones count as
            // Errors. Other statuses are left out. Each count is a separate synchronous query.
            details.PreProcessing = new PreProcessingSummary
            {
                Running = _readModel.PreProcessors
                    .Where(p => p.Item.Queue.Id == queue.Id)
                    .Count(dto => dto.Status == PreProcessorStatus.Queued || dto.Status == PreProcessorStatus.Running),
                Errors = _readModel.PreProcessors
                    .Where(p => p.Item.Queue.Id == queue.Id)
                    .Count(dto => dto.Status == PreProcessorStatus.Failed),

            };
            // A paused processor counts as running only if it started within the last 15 minutes.
            // For example, at 12:00 the cutoff is 11:45, so one paused after starting at 11:50
            // counts, but one that started at 11:40 does not.
            var recent = DateTimeOffset.UtcNow.Subtract(TimeSpan.FromMinutes(15));
            details.Processing = new ProcessingSummary
            {
                Running = _readModel.Processors
                    .Where(p => p.Item.Queue.Id == queue.Id)
                    .Count(dto =>
                            dto.Status == PriraTor.WebApps.Indexing.Domain.Processor.ProcessorStatus.Processing
                            || dto.Status == PriraTor.WebApps.Indexing.Domain.Processor.ProcessorStatus.Queued
                            || (dto.Status == PriraTor.WebApps.Indexing.Domain.Processor.ProcessorStatus.Paused
                                && dto.Started > recent)
                    ),
                Errors = _readModel.Processors
                    .Where(p => p.Item.Queue.Id == queue.Id)
                    .Count(dto => dto.Status == PriraTor.WebApps.Indexing.Domain.Processor.ProcessorStatus.Failed),

            };

            return details;
        }

        /// <summary>
        /// The label is derived from the class name by dropping "QueueType" and lowercasing the
        /// rest, so PersonalQueueType gives "personal" and SharedQueueType gives "shared". Any
        /// other type gives "unknown".
        /// </summary>
        private static string getTypeName(IQueueType type)
        {
            switch (type)
            {
                case PersonalQueueType _:
                    return nameof(PersonalQueueType).Replace("QueueType", "").ToLower();
                case SharedQueueType _:
                    return nameof(SharedQueueType).Replace("QueueType", "").ToLower();
                default:
                    return "unknown";
            }
        }
    }
}
