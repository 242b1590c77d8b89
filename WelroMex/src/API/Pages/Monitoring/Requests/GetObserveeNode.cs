/*
 * Answers a MediatR request for one node of a monitored observee. It first checks that the caller
 * may view monitoring on the page, then finds the monitoring page and the observee by its GUID. A
 * query service chosen for that observee returns the node's parents, the node itself and its
 * children. The results pass through one shared AutoMapper instance into an ObserveeNode, along
 * with the observee's download flag. Failed authorization, a missing page, a malformed observee id
 * and an unknown observee each throw instead of returning an empty result.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Monitoring.Query;
using WelroMex.API.Pages.Monitoring.Models;
using WelroMex.Pages;
using MediatR;

namespace WelroMex.API.Pages.Monitoring.Requests
{
    public static class GetObserveeNode
    {
        /// <summary>
        /// Values are stored as given and never validated here; the handler parses and checks them.
        /// </summary>
        public class Request : IRequest<ObserveeNode>
        {
            public string PageId { get; }
            public string ObserveeId { get; }
            public string NodeId { get; }
            public IPrincipal User { get; }

            public Request(string pageId, string observeeId, string nodeId, IPrincipal user)
            {
                PageId = pageId;
                ObserveeId = observeeId;
                NodeId = nodeId;
                User = user;
            }
        }

        public class Handler : IRequestHandler<Request, ObserveeNode>
        {
            private readonly IObserveeQueryResolver _observeeQueryResolver;
            private readonly IPageManagementService _pageManagement;
            private readonly IPermissionsService _authz;

            /// <summary>
            /// Every map uses ConvertUsing with a hand-built object, so only the listed properties
            /// are copied: INodeChild.Type goes to SubType and INodeSummary.Items goes to Count.
            /// </summary>
            private static IMapper getMapper()
            {
                var config = new MapperConfiguration(expression =>
                {
                    expression.CreateMap<INodeChild, ObserveeNodeChild>()
                        .ConvertUsing(child => new ObserveeNodeChild
                        {
                            Children = child.Children,
                            Name = child.Name,
                            Modified = child.Modified,
                            Id = child.Id,
                            SubType = child.Type,
                        });
                    expression.CreateMap<INodeSummary, NodeSummary>()
                        .ConvertUsing(summary => new NodeSummary
                        {
                            Name = summary.Name,
                            Id = summary.Id,
                            Count = summary.Items
                        });

                    // The "D" format writes the Guid as 32 hex digits in hyphenated groups,
                    // without braces.
                    expression.CreateMap<PriraTor.WebApps.Administration.Pages.Monitoring.IObservee, ObserveeSummary>()
                        .ConvertUsing(observee => new ObserveeSummary
                        {
                            Id = observee.Id.ToString("D"),
                            Name = observee.Name,
                            Type = observee.Type
                        });
                });

                return config.CreateMapper();
            }

            /// <summary>
            /// Static, so the configuration is built once and shared by every Handler instance.
            /// </summary>
            private static readonly IMapper Mapper = getMapper();

            public Handler(IObserveeQueryResolver observeeQueryResolver, IPageManagementService pageManagement, IPermissionsService authz)
            {
                _observeeQueryResolver = observeeQueryResolver;
                _pageManagement = pageManagement;
                _authz = authz;
            }

            public async Task<ObserveeNode> Handle(Request request, CancellationToken cancellationToken)
            {
                // Authorization runs before any lookup, so an unauthorized caller gets a
                // message-less InvalidOperationException even when the page does not exist.
                if (!_authz.Authorize(
                    request.User,
                    MonitoringResource.ForPage(request.PageId),
                    "http://webapps.prirator.com/authorization/operations/monitoring/page#view"
                    ))
                {
                    throw new InvalidOperationException();
                }

                // getObservee throws on its own for a missing page or a bad id, so null here means
                // the page exists but holds no observee with that GUID.
                var observee = getObservee(request);
                if (observee == null)
                {
                    throw new InvalidOperationException("Could not find requested observee");
                }

                // The query service is obtained per observee rather than injected, and the same
                // service answers all three queries below.
                var queryService = _observeeQueryResolver.For(observee);

                // The three queries run one after another with the same NodeId and cancellation
                // token, each awaited before the next starts.
                var parents = await queryService.GetParents(observee, request.NodeId, cancellationToken);
                var node = await queryService.GetNode(observee, request.NodeId, cancellationToken);
                var children = await queryService.GetNodeChildren(observee, request.NodeId, cancellationToken);

                return new ObserveeNode
                {
                    Parents = Mapper.Map<ObserveeNodeChild[]>(parents),
                    Node = Mapper.Map<NodeSummary>(node),
                    Observee = Mapper.Map<ObserveeSummary>(observee),
                    Children = Mapper.Map<ObserveeNodeChild[]>(children),
                    AllowDownloadingFiles = observee.AllowDownloadingFiles
                };
            }

            /// <summary>
            /// Only pages that implement IMonitoringPage are searched, so a page with a matching id
            /// but another type counts as not found.
            /// </summary>
            private PriraTor.WebApps.Administration.Pages.Monitoring.IObservee getObservee(Request request)
            {
                var page = _pageManagement.GetPages()
                    .OfType<PriraTor.WebApps.Administration.Pages.Monitoring.IMonitoringPage>()
                    .FirstOrDefault(p => p.Id == request.PageId);

                if (page == null)
                {
                    throw new AppPageNotFoundException(request.PageId);
                }

                // TryParse accepts several layouts, for example with or without hyphens or braces,
                // so more than the "D" form matches.
                if (!Guid.TryParse(request.ObserveeId, out var obsId))
                {
                    throw new InvalidOperationException("Observee Id is not valid");
                }

                // Returns null when no observee matches; if several share the GUID, the first one
                // wins.
                return page.Observees.FirstOrDefault(observee => observee.Id == obsId);
            }
        }
    }
}
