/*
 * Answers a MediatR ProcessingSummaryQuery by building a ProcessingSummary for one indexing queue.
 * Handle first checks that the caller may view the queue. It then loads the 50 most recently
 * started processors with their items, queues and stages, the queue itself, and the indexing page
 * matching the query's page id. AutoMapper is configured once in the static constructor and shared
 * by every instance; it turns these into models. buildMoveGroups then adds the page's group, and a
 * further query per item fills in its display name from the item's file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.MVC.Models.Indexing;
using MediatR;
using Microsoft.EntityFrameworkCore;
using WelroMex.Models.RIA;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing;
using WelroMex.MVC.Pages.Indexing.Models;

namespace WelroMex.MVC.Queries.Indexing
{
    internal class ProcessingSummaryQueryHandler : IRequestHandler<ProcessingSummaryQuery, ProcessingSummary>
    {
        private readonly IndexingReadContext _readModel;
        private static readonly IMapper Mapper;
        private readonly IPageManagementService _pageManagement;
        private readonly IFileStorageRepository _files;
        private readonly IPermissionsService _permissions;

        /// <summary>
        /// Runs once for the type, so every handler instance shares this mapper; pages are turned
        /// into PageModel by PageModelConverter rather than by member matching.
        /// </summary>
        static ProcessingSummaryQueryHandler()
        {
            var mapperConfiguration = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<ProcessorDto, ProcessingSummaryItemModel>();
                cfg.CreateMap<QueueDto, QueueModel>();
                cfg.CreateMap<IIndexingPage, PageModel>().ConvertUsing<PageModelConverter>();
                cfg.CreateMap<ProcessorStageDto, ProcessingSummaryItemStageModel>();
            });
            Mapper = mapperConfiguration.CreateMapper();
        }

        /// <summary>
        /// Leaves the group unset when the page has none. Otherwise the members are every managed
        /// page whose Id appears in the group's Pages list, and CanMoveItems follows the group's
        /// Enabled flag.
        /// </summary>
        private void buildMoveGroups(IIndexingPage page, PageModel model)
        {
            if (page.Group == null)
                return;
            model.Group = new GroupModel
            {
                CanMoveItems = page.Group.Enabled,
                ControlName = page.Group.ControlName,
                Members = Mapper.Map<GroupMemberModel[]>(_pageManagement.GetPages()
                    .Where(p => page.Group.Pages.Any(s => s == p.Id)))
            };
        }

        public ProcessingSummaryQueryHandler(IndexingReadContext readModel, IPageManagementService pageManagement, IFileStorageRepository files, IPermissionsService permissions)
        {
            _readModel = readModel;
            _pageManagement = pageManagement;
            _files = files;
            _permissions = permissions;
        }

        public async Task<ProcessingSummary> Handle(ProcessingSummaryQuery message, CancellationToken ct)
        {
            // A denied caller gets QueueNotFoundException before any database query runs.
            await guardQueue(message.QueueId);

            // Newest first by Started and capped at 50 rows; Stages are included so that each item
            // model gets its stages mapped.
            var processors = await _readModel.Processors.Include(p => p.Item).ThenInclude(i => i.Queue).Include(dto => dto.Stages).Where(p => p.Item.Queue.Id == message.QueueId).AsQueryable().OrderByDescending(dto => dto.Started).Take(50).ToListAsync(ct);
            var queue = await _readModel.Queues.FindAsync(message.QueueId);

            // Null when no indexing page has the requested id.
            var page = _pageManagement.GetPages().OfType<IIndexingPage>().FirstOrDefault(p => p.Id == message.PageId);

            var model = new ProcessingSummary
            {
                Items = Mapper.Map<ProcessingSummaryItemModel[]>(processors),
                Queue = Mapper.Map<QueueModel>(queue),
                Page = Mapper.Map<PageModel>(page)
            };

            buildMoveGroups(page, model.Page);

            // Costs one more database query per item, at most 50. When the file name is null, the
            // item id in "D" format (hyphenated, e.g. 0f8fad5b-d9cb-469f-a165-70867728950e)
            // becomes the name.
            foreach (var item in model.Items)
            {
                var processor = await _readModel.Processors.Include(p => p.Item).ThenInclude(i => i.File).AsQueryable().FirstOrDefaultAsync(p => p.Item.Id == item.ItemId, ct);
                item.Name = processor.Item.File.Name ?? processor.Item.Id.ToString("D");
            }

            return model;
        }

        /// <summary>
        /// Authorizes the thread's current principal for the queue's view operation. A denial is
        /// returned as a faulted task rather than thrown synchronously, so the exception surfaces
        /// where Handle awaits it.
        /// </summary>
        private Task guardQueue(Guid queueId) =>
            !_permissions.Authorize(Thread.CurrentPrincipal, IndexingResource.ForQueue(queueId),
                    "http://webapps.prirator.com/authorization/operations/indexing/queue#view")
                ? Task.FromException(new QueueNotFoundException(queueId))
                : Task.CompletedTask;
    }
}
