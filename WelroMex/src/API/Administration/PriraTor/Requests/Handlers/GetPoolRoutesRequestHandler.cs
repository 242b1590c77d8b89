/*
 * Lists the routes offered by the members of a pool, grouped by route name across instances. The
 * pool comes from the service; getEnabledInstances joins its member ids to the known instances and
 * drops disabled or missing ones. getRoutes then asks each remaining instance for its routes in
 * parallel under one timeout and returns a dictionary keyed by instance id, null where the lookup
 * failed. Handle reads that dictionary to build the route groups, filters them in universal mode,
 * and builds the response. getEnabledInstances must run first, because its list sets which keys
 * getRoutes fills.
 */
using PriraTor.WebApps.Integrations.PriraTor;
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Net;
using WelroMex.Administration;
using Serilog;
using ServerInstance = PriraTor.WebApps.Integrations.PriraTor.Instance;
using ServerPool = WelroMex.PriraTorServer.Pool;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{
    public class GetPoolRoutesRequestHandler : IRequestHandler<GetPoolRoutesRequest, GetPoolRoutesResponse>
    {
        private readonly SettingsManager _settingsManager;
        private readonly IPriraTorServerService _priratorService;
        private readonly ILogger _logger = Log.ForContext<GetPoolRoutesRequestHandler>();

        public GetPoolRoutesRequestHandler(SettingsManager settingsManager, IPriraTorServerService priratorService)
        {
            _settingsManager = settingsManager;
            _priratorService = priratorService;
        }

        public async Task<GetPoolRoutesResponse> Handle(GetPoolRoutesRequest request, CancellationToken cancellationToken)
        {
            // The pool is read through the service with the caller's token, not from cached
            // settings; a missing pool becomes a 404 before any instance is touched.
            var pool = await _priratorService.GetPool(request.PoolId, cancellationToken);

            if (pool == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // Materialised once because the list is read for routes, contactable members and both
            // Members arrays.
            var enabledInstances = getEnabledInstances(pool)
                .ToList();
            // Every enabled instance gets a key here, because enabledInstances already excludes
            // null instances and getRoutes filters on the same condition, so the indexer in
            // contactable finds each key.
            var instanceRoutes = await getRoutes(enabledInstances, cancellationToken);
            // Members whose route lookup failed or timed out have a null entry and are left out of
            // "contactable".
            var contactable = enabledInstances.Where(i => instanceRoutes[i.Key] != null);
            // Flattens the lookups into pairs of instance id and route, skipping failed lookups
            // and null routes, then groups them by route name. Example: A has routes X and Y and B
            // has X, so the groups are X with A and B, and Y with A alone.
            var routesByName = instanceRoutes
                .Where(i => i.Value != null)
                .SelectMany((pair, i) => pair.Value.Where(v => v != null).Select(p => new { instanceId = pair.Key, route = p }))
                .GroupBy(arg => arg.route.Name);

            // In universal mode only route names present on every contactable member are kept;
            // unreachable members do not veto a route.
            if (request.Universal)
            {
                // Example: with A and B contactable, group X holds both and stays, while group Y
                // lacks B and is removed.
                routesByName = routesByName.Where(grouping => contactable.All(i => grouping.Any(r => r.instanceId == i.Key)) && grouping.All(arg => arg.route != null));
            }

            // Routes are ordered by how many members carry them, most first. Each route's
            // Universal flag is computed in both modes, so a non-universal request still shows
            // which names every contactable member has. Cached is always false in this handler.
            return new GetPoolRoutesResponse
            {
                Members = enabledInstances.Select(i => new Models.Instance
                {
                    Id = i.Value.Id,
                    Name = i.Value.Name,
                    Disabled = i.Value.Disabled,
                    Endpoint = i.Value.Endpoint
                }).ToArray(),
                Cached = false,
                Universal = request.Universal,
                Pool = new Models.Pool
                {
                    Id = pool.Id,
                    Name = pool.Name,
                    Description = pool.Description,
                    Members = enabledInstances.Select(i => i.Key).ToArray()
                },
                Route = routesByName.OrderByDescending(g => g.Count()).Select(r => new PoolRoute
                {
                    Name = r.Key,
                    Universal = contactable.All(i => r.Any(gr => gr.instanceId == i.Key && gr.route != null)),
                    Members = r.Select(m => new InstanceRoute { InstanceId = m.instanceId, RouteId = m.route.Id }).ToArray()
                }).ToArray()
            };
        }

        /// <summary>
        /// The returned value is null for an instance whose lookup threw or was cancelled, and a
        /// route list otherwise.
        /// </summary>
        private async Task<Dictionary<Guid, IEnumerable<WelroMex.PriraTorServer.Route>>> getRoutes(
            IEnumerable<KeyValuePair<Guid, ServerInstance>> enabledInstances, CancellationToken cancellationToken)
        {
            // One five-second budget covers all lookups together, since they run in parallel and
            // share the token.
            var timeoutCts = new CancellationTokenSource();
            
            // The five seconds start here, before any lookup begins, so a slow instance only
            // delays the response up to this limit.
            timeoutCts.CancelAfter(TimeSpan.FromSeconds(5));

            // Linked so either the caller's cancellation or the timeout stops the lookups.
            var timeoutCt = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

            // Each lookup catches its own exception, so WhenAll never faults and one failing
            // instance cannot fail the whole request.
            return (await Task.WhenAll(enabledInstances.Where(pair => pair.Value != null)
                .Select(async (pair, i) =>
                {
                    var instanceId = pair.Key;
                    try
                    {                        
                        var routes = await _priratorService.GetRoutes(instanceId, timeoutCt.Token);
                        return new { id = instanceId, routes };
                    }
                    catch (Exception exception)
                    {
                        _logger.Error(exception, "Failed to get routes for instance {instanceId}", instanceId);

                        // The cast gives the null the same anonymous type as the success branch,
                        // so both branches return one type.
                        return new { id = instanceId, routes = (IEnumerable<WelroMex.PriraTorServer.Route>)null };
                    }
                })))
                .ToDictionary(arg => arg.id, arg => arg.routes);
        }

        /// <summary>
        /// Groups the joined instances by whether they are missing or disabled, so the true group
        /// holds the ones to skip and the false group the ones to use.
        /// </summary>
        private IEnumerable<KeyValuePair<Guid, ServerInstance>> getEnabledInstances(ServerPool pool)
        {
            // Only pool members that match a known instance survive the join; ids with no instance
            // are dropped without a warning.
            var instances = _priratorService.GetInstances().Join(pool.Members, instance => instance.Id, guid => guid, (instance, guid) => new { id = guid, instance })
                .ToDictionary(arg => arg.id, arg => arg.instance)
                .GroupBy(pair => pair.Value == null || pair.Value.Disabled)
                .ToList();

            // Only the skipped group is walked here, each entry giving one warning.
            foreach (var pair in instances.Where((pairs, i) => pairs.Key).SelectMany(p=>p))
            {
                // Skipped members are logged so a shrunken member list can be traced.
                _logger.Warning("Instance {instanceId} does not exist or is disabled", pair.Key);
            }

            // When every member is skipped, an empty sequence is returned and the response has no
            // members or routes.
            return instances.Where(g => !g.Key).SelectMany((pairs, i) => pairs);
        }
    }
}
