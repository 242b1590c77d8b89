/*
 * Answers a paged request for indexing queues. It narrows the queue types by page and type id,
 * asks the mediator for queue summaries with counts and dates, then keeps only the queues the
 * current user may view. It drops empty queues unless asked not to, sorts them, fills in type
 * details from the indexing pages, and can filter by name. Offset and limit are applied last. The
 * static mapper and the page service are used in both the query step and the model step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using WelroMex.API.Pages.Indexing.Models;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing.Queries;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Util;
using MediatR;
using Serilog;
using QueueStatus = PriraTor.WebApps.Indexing.ReadModel.QueueStatus;

namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    public class GetQueuesRequestHandler : IRequestHandler<GetQueuesRequest, GetQueuesResponse>
    {
        private readonly IMediator _mediator;
        private readonly IPageManagementService _pageManagement;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;
        /// <summary>
        /// Built once when the class is first used and shared by every handler instance.
        /// </summary>
        private static readonly IMapper Mapper = createMapper();
        private readonly ILogger _logger = Log.ForContext<GetQueuesRequestHandler>();

        public GetQueuesRequestHandler(IMediator mediator, IPageManagementService pageManagement, IPermissionsService authz, IPrincipal user)
        {
            _mediator = mediator;
            _pageManagement = pageManagement;
            _authz = authz;
            _user = user;
        }

        public async Task<GetQueuesResponse> Handle(GetQueuesRequest request, CancellationToken cancellationToken)
        {
            // The query must finish before the model is built, because authorization, filtering
            // and paging all work on its result.
            var result = await getResults(request);
            return buildModel(request, result);
        }

        private Task<QueuesQueryResult> getResults(GetQueuesRequest request)
        {
            var query = new QueuesQuery
            {
                Types = getTypes(request),
                CalculateCounts = true,
                CalculateDates =  true,
                Status = request.Parameters.Status == null ? (QueueStatus[])null : Mapper.Map<QueueStatus[]>(request.Parameters.Status),
            };
            return _mediator.Send(query);
        }

        /// <summary>
        /// Returns null when neither PageId nor TypeId is given. When both are given it returns
        /// their intersection: if the page types the user may view are {A, B}, TypeId B gives {B}
        /// and TypeId C gives an empty array. An unknown page gives an empty array.
        /// </summary>
        private Guid[] getTypes(GetQueuesRequest request)
        {
            IEnumerable<Guid> accessibleTypes = null;

            if (!request.Parameters.PageId.IsNullOrWhitespace())
            {
                _logger.Debug("PageId {pageId} provided. Getting accessible page types for that page", request.Parameters.PageId);
                accessibleTypes = getPageTypes(request.Parameters.PageId);
            }

            if (request.Parameters.TypeId.HasValue)
            {
                var typeIds = new[] { request.Parameters.TypeId.Value };
                accessibleTypes = accessibleTypes == null ? typeIds : accessibleTypes.Intersect(typeIds);
            }

            return accessibleTypes?.ToArray();
        }

        private IEnumerable<Guid> getPageTypes(string pageId)
        {
            var page = _pageManagement.GetPages().GetPage<IIndexingPage>(pageId);
            // The Where is deferred, so the per-type authorization calls run only when getTypes
            // calls ToArray.
            return page == null 
                ? Enumerable.Empty<Guid>() 
                : page.QueueTypes.Select(t => t.Id)
                    .Where(id => _authz.Authorize(_user, PriraTor.WebApps.Authorization.Contracts.Pages.Indexing.IndexingResource.ForQueueType(id), "http://webapps.prirator.com/authorization/operations/indexing/queueType#view"));
        }

        private GetQueuesResponse buildModel(GetQueuesRequest request, QueuesQueryResult result)
        {
            // Offset and limit are clamped before use: a Limit of 250 becomes 100, -5 becomes 0,
            // and a missing Limit becomes 100. A negative Offset becomes 0.
            var offset = Math.Max(0,(request.Parameters.Offset ?? 0));
            var limit = Math.Max(0, Math.Min(100, (request.Parameters.Limit ?? 100)));

            var accessible = result.Queues
                .Where(s => _authz.Authorize(_user, PriraTor.WebApps.Authorization.Contracts.Pages.Indexing.IndexingResource.ForQueue(s.Id), "http://webapps.prirator.com/authorization/operations/indexing/queue#view"));
            // Zero-count queues are kept only when Empty is set. ToList runs the deferred
            // per-queue authorization once, so it is not repeated by the later steps.
            var allowedType = accessible.Where(summary => request.Parameters.Empty || summary.Count > 0).ToList();
            allowedType = order(allowedType, request).ToList();

            var queues = Mapper.Map<IndexingQueueModel[]>(allowedType).ToList();
            // Type ids must be unique across all indexing pages, because ToDictionary throws on a
            // duplicate key.
            var types = _pageManagement.GetPages().OfType<IIndexingPage>().ToList().SelectMany(page => page.QueueTypes)
                .ToDictionary(t => t.Id, t => t);

            // Each item here is a queue's QueueTypeModel, which the mapper filled with only an Id.
            // Types not found on any page keep just that Id.
            foreach (var queue in queues.Select(q => q.Type))
            {
                if (types.TryGetValue(queue.Id, out var type))
                {
                    queue.Name = type.Name;
                    queue.Default = type.Default;
                    queue.Type = getTypeName(type);
                }
            }
            
            // The name match ignores case because both sides are lowercased. It runs after
            // sorting, so matches keep the sorted order.
            if (request.Parameters.Name != null)
            {
                var lowerName = request.Parameters.Name.ToLower();

                var sharedTypes = types.Where(t => t.Value is SharedQueueType).ToList();
                var personalTypes = types.Where(t => t.Value is PersonalQueueType).ToList();

                var matchedQueues = new List<IndexingQueueModel>();

                foreach (var queue in queues)
                {
                    // TypeId is checked again here in case the query returned queues of other
                    // types.
                    if (request.Parameters.TypeId != null && queue.Type.Id != request.Parameters.TypeId)
                    {
                        continue;
                    }

                    // In friendly mode, a shared type matches on "TypeName - QueueName", or on
                    // TypeName alone when the queue is named "default". For example, with type
                    // "Invoices", queue "EU" matches "voices - e", and queue "default" matches
                    // "invoices". A personal type matches on the queue name only. Queues of any
                    // other type never match in this mode.
                    if (request.Parameters.FriendlyName)
                    {
                        if (sharedTypes.Select(s => s.Key).Contains(queue.Type.Id))
                        {
                            var friendlyName = $"{queue.Type.Name} - {queue.Name}";

                            if (queue.Name == "default")
                            {
                                friendlyName = queue.Type.Name;
                            }

                            if (friendlyName.ToLower().Contains(lowerName))
                            {
                                matchedQueues.Add(queue);
                            }
                        }
                        
                        if (personalTypes.Select(s => s.Key).Contains(queue.Type.Id) && queue.Name.ToLower().Contains(lowerName))
                        {
                            matchedQueues.Add(queue);
                        }
                    }
                    else
                    {
                        if (queue.Name.ToLower().Contains(lowerName))
                        {
                            matchedQueues.Add(queue);
                        }
                    }
                }

                queues = matchedQueues;
            }

            // An offset past the end resets to the first page: with 30 queues and Offset 40,
            // paging starts at 0. Total counts every queue that passed the filters, not just the
            // page returned.
            offset = queues.Count() < offset ? 0 : offset;
            return new GetQueuesResponse
            {
                Offset = offset,
                Limit = limit,
                Total = queues.Count(),
                Queues = queues.Skip(offset).Take(limit).ToArray()
            };
        }

        /// <summary>
        /// Any queue type that is neither personal nor shared gets "unknown".
        /// </summary>
        private string getTypeName(IQueueType value)
        {
            string typeName;
            switch (value)
            {
                case PersonalQueueType _:
                    typeName = PersonalQueueType.Type;
                    break;
                case SharedQueueType _:
                    typeName = SharedQueueType.Type;
                    break;
                default:
                    typeName = "unknown";
                    break;
            }

            return typeName;
        }

        /// <summary>
        /// With no Sort value, queues are ordered by count, largest first. Otherwise a leading '+'
        /// or '-' is stripped and the rest picks the key. An unrecognized key falls back to count.
        /// </summary>
        private IEnumerable<IQueueSummary> order(IEnumerable<IQueueSummary> accessible, GetQueuesRequest request)
        {
            string sort = request.Parameters.Sort;
            Func<IQueueSummary, object> sorter = summary => summary.Count;
            if (sort.IsNullOrWhitespace())
            {
                return accessible.OrderByDescending(summary => summary.Count);
            }

            var name = sort.TrimStart('-', '+');
            switch (name)
            {
                case "name":
                    sorter = summary => summary.Name;
                    break;
                case "count":
                    sorter = summary => summary.Count;
                    break;
                case "oldest":
                    // A queue with no Oldest value sorts as the default value of that type.
                    sorter = summary => summary.Oldest.GetValueOrDefault();
                    break;
            }

            // Only a leading '+' gives ascending order, so "+name" sorts A to Z, while "name" and
            // "-name" both sort descending.
            var descending = true;
            if (sort.StartsWith("-"))
            {
                descending = true;
            }
            else if (sort.StartsWith("+"))
            {
                descending = false;
            }

            return descending ? accessible.OrderByDescending(sorter) : accessible.OrderBy(sorter);
        }

        private static IMapper createMapper()
        {
            var cfg = new MapperConfiguration(expression =>
            {
                // The mapper sets only the type Id. The type's name, default flag and type name
                // are copied from the pages in buildModel.
                expression.CreateMap<PriraTor.WebApps.Indexing.Queries.IQueueSummary, IndexingQueueModel>()
                    .ForMember(model => model.Type, configurationExpression =>
                    {
                        configurationExpression.MapFrom(summary => new QueueTypeModel { Id = summary.TypeId });
                    });
            });

            return cfg.CreateMapper();
        }
    }
}
