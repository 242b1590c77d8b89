/*
 * Lists the queue types defined on indexing pages that the current principal may view, as
 * QueueTypeModel objects. The MediatR handler gathers the non-deleted queue types of every
 * indexing page, or only of the page whose id matches PageId. It can then narrow them to one
 * concrete class chosen by the Type string. It keeps those for which the permissions service
 * authorizes the queueType view operation. The result is mapped by a mapper built on each call,
 * which turns the concrete class back into the same "personal" or "shared" string.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using WelroMex.API.Pages.Indexing.Models;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public static class GetQueueTypes
    {
        /// <summary>
        /// Both filters are optional, and a null value turns that filter off.
        /// </summary>
        public class Request : IRequest<QueueTypeModel[]>
        {
            public string PageId { get; }

            public string Type { get; }

            public Request(string pageId = null, string type = null)
            {
                PageId = pageId;
                Type = type;
            }
        }

        public class Handler : IRequestHandler<Request, QueueTypeModel[]>
        {
            private readonly IPageManagementService _pageManagement;

            private readonly IPermissionsService _permissions;

            public Handler(IPageManagementService pageManagement, IPermissionsService permissions)
            {
                _pageManagement = pageManagement;
                _permissions = permissions;
            }

            public Task<QueueTypeModel[]> Handle(Request request, CancellationToken cancellationToken)
            {
                // The query stays lazy, so the page, type and permission filters all run only when
                // the mapper enumerates it.
                var types = _pageManagement.GetPages().OfType<IIndexingPage>()
                    .Where(page => request.PageId == null || page.Id == request.PageId)
                    .SelectMany(page => page.QueueTypes).Where(type => !type.Deleted);

                if (request.Type != null)
                {
                    // An unrecognised string such as "team" makes getType return null, and the
                    // filter then lets every type through instead of returning nothing.
                    var matchedType = getType(request.Type);
                    types = types.Where(type => matchedType == null || type.GetType() == matchedType);
                }

                // Authorization is checked for each queue type against the principal on the
                // current thread, not one carried by the request.
                types = types.Where(type => _permissions.Authorize(Thread.CurrentPrincipal,
                    IndexingResource.ForQueueType(type.Id),
                    "http://webapps.prirator.com/authorization/operations/indexing/queueType#view"));

                return Task.FromResult(createMapper().Map<QueueTypeModel[]>(types));
            }

            private IMapper createMapper()
            {
                return new MapperConfiguration(cfg =>
                {
                    cfg.CreateMap<IQueueType, QueueTypeModel>();
                    cfg.CreateMap<SharedQueueType, QueueTypeModel>()
                        .IncludeBase<IQueueType, QueueTypeModel>()
                        .ForMember(model => model.Type, expression => expression.MapFrom(type => getTypeName(type)));
                    cfg.CreateMap<PersonalQueueType, QueueTypeModel>()
                        .IncludeBase<IQueueType, QueueTypeModel>()
                        .ForMember(model => model.Type, expression => expression.MapFrom(type => getTypeName(type)));
                }).CreateMapper();
            }

            private System.Type getType(string type)
            {
                switch (type)
                {
                    case "personal":
                        return typeof(PersonalQueueType);
                    case "shared":
                        return typeof(SharedQueueType);
                }

                return null;
            }

            private static string getTypeName(IQueueType type)
            {
                return type is PersonalQueueType ? "personal" :
                    type is SharedQueueType ? "shared" : "unknown";
            }
        }
    }
}
