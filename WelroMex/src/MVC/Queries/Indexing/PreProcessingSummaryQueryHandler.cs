/*
 * Answers the pre-processing summary query. It resolves the indexing page, picks the requested or
 * default queue, checks view permission, and then reads the queue and its pre-processors without
 * change tracking. One filtered query is counted for the total and then paged for the items. The
 * loaded entities are mapped into the summary, with stages ordered by Order and jobs by start
 * time.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.Services;
using WelroMex.MVC.Models.Indexing;
using WelroMex.Models.RIA;
using Status = PriraTor.WebApps.Indexing.ReadModel.PreProcessing.Status;
using StageStatus = PriraTor.WebApps.Indexing.ReadModel.PreProcessing.StageStatus;

namespace WelroMex.MVC.Queries.Indexing
{
    /// <summary>
    /// The pre-processors of a queue's items (the page's default queue when none is named), newest
    /// first, a page at a time (50 by default); managers of the page may retry, skip and cancel.
    /// </summary>
    internal class PreProcessingSummaryQueryHandler : IRequestHandler<PreProcessingSummaryQuery, PreProcessingSummary>
    {
        private readonly IndexingReadContext _read;
        private readonly IPageManagementService _pageManagement;
        private readonly IPermissionsService _permissions;
        private readonly IQueueService _queues;

        public PreProcessingSummaryQueryHandler(IndexingReadContext read, IPageManagementService pageManagement, IPermissionsService permissions, IQueueService queues)
        {
            _read = read;
            _pageManagement = pageManagement;
            _permissions = permissions;
            _queues = queues;
        }

        public async Task<PreProcessingSummary> Handle(PreProcessingSummaryQuery request, CancellationToken cancellationToken)
        {
            // A page id that does not resolve to an indexing page fails with
            // InvalidOperationException, not with a not-found exception.
            var page = _pageManagement.GetPage<IIndexingPage>(request.PageId) ?? throw new InvalidOperationException($"Page {request.PageId} is not an indexing page");
            // An explicit queue id wins. The default is asked for only when QueueId is null, and a
            // page without a default ends in QueueNotFoundException with a null id.
            var queueId = request.QueueId ?? await _queues.GetDefaultQueueForPage(page.Id, cancellationToken, request.User)
                          ?? throw new QueueNotFoundException(null);
            // Missing view permission throws the same exception as a missing queue, so the answer
            // does not show whether the queue exists.
            if (!_permissions.Authorize(request.User, IndexingResource.ForQueue(queueId), IndexingOperations.Queue.View))
                throw new QueueNotFoundException(queueId);

            var queue = await _read.Queues.AsNoTracking().FirstOrDefaultAsync(q => q.Id == queueId, cancellationToken) ?? throw new QueueNotFoundException(queueId);

            var preProcessors = _read.PreProcessors.AsNoTracking().Where(p => p.Item.Queue.Id == queueId);
            // A PreProcessorId that is null or not a GUID is ignored, and the whole queue is
            // listed.
            if (Guid.TryParse(request.PreProcessorId, out var preProcessorId))
                preProcessors = preProcessors.Where(p => p.Id == preProcessorId);

            // The total is counted before Skip and Take, so it is the size of the whole filtered
            // set, not of the returned page.
            var total = await preProcessors.LongCountAsync(cancellationToken);
            // Paging inputs are clamped. A negative Skip becomes 0, and Take is kept between 0 and
            // 500. For example, Take 1000 gives 500, Take -5 gives 0, and a null Take gives 50.
            var found = await preProcessors
                .Include(p => p.Item).ThenInclude(i => i.File)
                .Include(p => p.Stages).ThenInclude(s => s.Jobs)
                .OrderByDescending(p => p.Item.Added)
                .Skip(Math.Max(0, request.Skip ?? 0))
                .Take(Math.Max(0, Math.Min(500, request.Take ?? 50)))
                .ToListAsync(cancellationToken);

            // CanManage is checked against the page, not the queue. Statuses are converted by enum
            // name, so a name missing from the target enum makes Enum.Parse throw. Items without a
            // file are named by their id in "D" format, and only failed or cancelled jobs are
            // marked retryable.
            return new PreProcessingSummary
            {
                Total = total,
                CanManage = _permissions.Authorize(request.User, IndexingResource.ForPage(page.Id), "http://webapps.prirator.com/authorization/operations/indexing/page#manage"),
                Page = new PageModel { Id = page.Id, Name = page.Name },
                Queue = new QueueModel { Id = queue.Id.ToString(), Name = queue.ResolveName(page.QueueTypes) },
                Items = found.Select(p => new PreProcessingItem
                {
                    Id = p.Id,
                    ItemId = p.Item.Id,
                    Name = p.Item.File?.Name ?? p.Item.Id.ToString("D"),
                    Status = (Status)Enum.Parse(typeof(Status), p.Status.ToString()),
                    Started = p.Started,
                    Finished = p.Finished,
                    Stages = p.Stages.OrderBy(s => s.Order).Select(s => new PreProcessingStage
                    {
                        Id = s.StageId,
                        Name = s.StageId.ToString("D"),
                        Status = (StageStatus)Enum.Parse(typeof(StageStatus), s.Status.ToString()),
                        Jobs = s.Jobs.OrderBy(j => j.Started).Select(j => new PreProcessingJob
                        {
                            Id = j.Id,
                            Status = j.Status,
                            CanRetry = j.Status == JobStatus.Failed || j.Status == JobStatus.Cancelled
                        }).ToList()
                    }).ToList()
                }).ToList()
            };
        }
    }
}
