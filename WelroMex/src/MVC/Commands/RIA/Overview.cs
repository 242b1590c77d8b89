/*
 * Builds the indexing overview for one page from a MediatR request that carries only a page id,
 * which the validator requires to be non-empty. The handler finds the indexing page with that id,
 * authorizes the current principal for it, then queries the page's non-closed queues with counts
 * and oldest and newest dates of their non-deleted items. It maps the page and each queue to view
 * models through an AutoMapper configuration built in the constructor. Queue type and name mapping
 * look the queue's type up again across all indexing pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Util.Encoding;
using Microsoft.EntityFrameworkCore;
using WelroMex.MVC.Models.RIA;
using WelroMex.New_Core.Mediator;
using WelroMex.Pages;
using FluentValidation;
using MediatR;
using NodaTime;
using NodaTime.Extensions;
using Serilog;

namespace WelroMex.MVC.Commands.RIA
{
    public static class Overview
    {
        public class Request : IRequest<IndexingOverviewModel>
        {
            public string PageId { get; }

            public Request(string pageId)
            {
                PageId = pageId;
            }
        }

        internal class Validator : AbstractValidator<Request>
        {
            public Validator()
            {
                // NotEmpty fails on null, empty or whitespace-only ids, so the handler can assume
                // a real value when this validator runs first.
                RuleFor(command => command.PageId).NotEmpty().WithMessage("Page Id Must be have a value.").WithSeverity(Severity.Error);
            }
        }

        [Metered]
        internal class Handler : IRequestHandler<Request, IndexingOverviewModel>
        {
            private readonly IMapper _mapper;
            private readonly IPageManagementService _pageService;
            private readonly IndexingReadContext _indexingReadModel;
            private readonly IPermissionsService _permissions;

            public Handler(
                IMediator mediator,
                ILogger logger,
                UrlHelper urlHelper,
                EncodingHelper encodingHelper,
                IPageManagementService pageService,
                IndexingReadContext indexingReadModel, 
                IPermissionsService permissions)
            {
                _pageService = pageService;
                _indexingReadModel = indexingReadModel;
                _permissions = permissions;

                // Each handler instance builds its own mapper configuration; the queue maps read
                // _pageService only when a map runs, after the constructor has assigned it.
                _mapper = new MapperConfiguration(cfg =>
                {
                    cfg.CreateMap<IIndexingPage, IndexingOverviewModel>()
                        .ForMember(model => model.Page, map =>
                        {
                            map.MapFrom(page => page);
                        });

                    cfg.CreateMap<IEnumerable<QueueDto>, IndexingOverviewModel>()
                        .ForMember(model => model.Queues, map =>
                        {
                            map.MapFrom(queues => queues);
                        });;

                    cfg.CreateMap<IIndexingPage, OverviewPageModel>().ForMember(model => model.Name, map =>
                    {
                        map.MapFrom(page => page.Name);
                    });

                    cfg.CreateMap<QueueDto, OverviewQueueModel>()
                        .ForMember( model => model.Type, map =>
                        {
                            // Single throws if no queue type, or more than one, across all
                            // indexing pages has the queue's TypeId; GetPages is called again for
                            // every mapped queue.
                            map.MapFrom(queue => getQueueType(_pageService.GetPages().OfType<IIndexingPage>().SelectMany(p => p.QueueTypes).Single(t => t.Id == queue.TypeId)));
                        })
                        .ForMember(model => model.Name, map =>
                        {
                            // Same lookup as for Type, repeated separately for the name, so each
                            // mapped queue scans the pages twice.
                            map.MapFrom(queue => getQueueName(queue, _pageService.GetPages().OfType<IIndexingPage>().SelectMany(p => p.QueueTypes).Single(t => t.Id == queue.TypeId)));
                        });
                }).CreateMapper();
            }

            public async Task<IndexingOverviewModel> Handle(Request message, CancellationToken ct)
            {
                //Searches All Pages for a page with the same Page Id
                var page = _pageService.GetPages().OfType<IIndexingPage>().SingleOrDefault(p => p.Id == message.PageId);

                //Checks if the page has a result to prevent the program from facing null reference error or crash
                if (page == null)
                {
                    throw new AppPageNotFoundException(message.PageId);
                }

                // Authorization runs before any queue query, so a refused caller causes no
                // database read.
                guard(page);

                // The ids are materialized into a list so the Contains below becomes a set
                // membership test in the database query.
                var queueTypeIds = page.QueueTypes.Select(t => t.Id).ToList();
                // Min and Max run over nullable dates so a queue with no remaining items yields
                // null rather than failing; null becomes MaxValue for Oldest and MinValue for
                // Newest. Example: an empty queue gives Count 0, Oldest MaxValue, Newest MinValue.
                // Results come back largest queue first.
                var queueInformation = await _indexingReadModel.Queues.Where(q => queueTypeIds.Contains(q.TypeId) && q.Status != QueueStatus.Closed)
                    .Select(q => new { Queue = q, Items = q.Items.Where(item => item.Status != ItemStatus.Deleted)})
                    .Select(q => new
                    {
                        Queue = q.Queue,
                        Oldest = q.Items.Select(i => (DateTimeOffset?)i.Added).Min() ?? DateTimeOffset.MaxValue,
                        Newest = q.Items.Select(dto => (DateTimeOffset?)dto.Added).Max() ?? DateTimeOffset.MinValue,
                        Count = q.Items.Count()
                    })
                    .OrderByDescending(q => q.Count)
                    .ToListAsync(ct);

                // Deferred filter; it is evaluated as the loop below enumerates it, keeping the
                // count order.
                var permittedQueues = queueInformation.Where(arg => CanViewQueue(arg.Queue));

                var model = new IndexingOverviewModel();
                // Maps into the existing model instance, so Page is set here and Queues is
                // assigned separately afterwards.
                _mapper.Map<IIndexingPage, IndexingOverviewModel>(page, model);

                var queues = new List<OverviewQueueModel>();
                foreach (var info in permittedQueues)
                {
                    var queue = _mapper.Map<OverviewQueueModel>(info.Queue);
                    queues.Add(queue);


                    // Newest and Oldest turn the sentinels back into null, so a queue with no
                    // items reports no dates instead of the extreme values.
                    queue.Stats = new OverviewQueueStatsModel()
                    {
                        Items = info.Count,
                        Last = info.Newest.ToInstant(),
                        Newest = info.Newest == DateTimeOffset.MinValue ? (Instant?) null : info.Newest.ToInstant(),
                        Oldest = info.Oldest == DateTimeOffset.MaxValue ? (Instant?)null : info.Oldest.ToInstant()
                    };
                }

                model.Queues = queues.ToArray();

                return model;
            }

            private bool CanViewQueue(QueueDto queue)
            {
                return true;
            }

            private void guard(IIndexingPage page)
            {
                // Checks the principal on the current thread against the page's indexing resource
                // for a fixed operation identifier; a refusal surfaces as
                // UnauthorizedAccessException.
                if (!_permissions.Authorize(Thread.CurrentPrincipal, IndexingResource.ForPage(page.Id), "http://webapps.prirator.com/authorization/operations/indexing/page#overview"))
                {
                    throw new UnauthorizedAccessException();
                }
            }

            private string getQueueType(IQueueType type)
            {
                // Matches on the runtime type; any type other than the personal and shared queue
                // types maps to "unknown".
                switch (type)
                {
                    case PersonalQueueType _:
                        return "personal";
                    case SharedQueueType _:
                        return "shared";
                    default:
                        return "unknown";
                }
            }

            private string getQueueName(QueueDto queue, IQueueType type)
            {
                // For a shared type named "Inbox", a queue named "default" gives "Inbox" and a
                // queue named "Urgent" gives "Inbox - Urgent". A personal queue shows only its own
                // name, with null shown as an empty string.
                switch (type)
                {
                    case PersonalQueueType _:
                        return queue.Name ?? "";
                    case SharedQueueType shared when queue.Name == "default":
                        return shared.Name ?? "";
                    case SharedQueueType shared:
                        return shared.Name + " - " + queue.Name;
                    default:
                        return "Unknown Queue";
                }
            }
        }
    }
}
