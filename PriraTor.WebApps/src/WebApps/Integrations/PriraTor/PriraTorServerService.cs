/*
 * Keeps PriraTor server instances in the site settings' list, and reads pools from them. Each
 * change updates the list and then calls Save. Lookups by id take the first instance with that id.
 * Routes come from the servers themselves through a new PriraTorServerClient for each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Serilog;
using WelroMex.PriraTorServer;

namespace PriraTor.WebApps.Integrations.PriraTor
{
    /// <summary>
    /// Keeps the instances and reads the pools through the site's settings; asks the servers
    /// themselves for their routes.
    /// </summary>
    public class PriraTorServerService : IPriraTorServerService
    {
        private readonly ILogger _logger = Log.ForContext<PriraTorServerService>();
        private readonly IPriraTorServerSettings _settings;

        public PriraTorServerService(IPriraTorServerSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// ToList hands out a copy, so callers cannot change the stored list and may enumerate
        /// while it changes.
        /// </summary>
        public IEnumerable<Instance> GetInstances() => _settings.Instances.ToList();

        public Task<Instance> GetInstance(Guid id) => Task.FromResult(find(id));

        public async Task<Guid> CreateInstance(Instance instance)
        {
            // Any Id the caller set is overwritten.
            instance.Id = Guid.NewGuid();
            _settings.Instances.Add(instance);
            await _settings.Save();
            _logger.Information("Added PriraTor server {instanceId} at {endpoint}", instance.Id, instance.Endpoint);
            return instance.Id;
        }

        public async Task UpdateInstance(Guid id, Instance instance)
        {
            // The HttpResponseException makes an unknown id into a 404 when this runs inside a Web
            // API action.
            var existing = find(id) ?? throw new HttpResponseException(HttpStatusCode.NotFound);
            // Only these three fields are copied onto the stored object; the Id in instance is
            // ignored, so an instance's id never changes here.
            existing.Name = instance.Name;
            existing.Endpoint = instance.Endpoint;
            existing.Disabled = instance.Disabled;
            await _settings.Save();
        }

        public async Task RemoveInstance(Guid id)
        {
            var existing = find(id) ?? throw new HttpResponseException(HttpStatusCode.NotFound);
            _settings.Instances.Remove(existing);
            await _settings.Save();
            _logger.Information("Removed PriraTor server {instanceId}", id);
        }

        public Task<IEnumerable<Route>> GetRoutes(Guid instanceId, CancellationToken cancellationToken)
        {
            // An unknown id throws InvalidOperationException here, not the 404 used by update and
            // remove.
            var instance = find(instanceId) ?? throw new InvalidOperationException($"PriraTor server instance {instanceId} does not exist");
            // Instances keep no key, so routes are asked for without one.
            return GetRoutes(new Uri(instance.Endpoint), null, cancellationToken);
        }

        public Task<IEnumerable<Route>> GetRoutes(Uri address, string key, CancellationToken cancellationToken)
        {
            _logger.Debug("Getting routes of {address}", address);
            return new PriraTorServerClient(address, key).GetRoutes(cancellationToken);
        }

        public Task<Pool> GetPool(Guid id, CancellationToken cancellationToken)
            => Task.FromResult(_settings.Pools.FirstOrDefault(pool => pool.Id == id));

        /// <summary>
        /// With more than one instance under an id, the first in the list wins.
        /// </summary>
        private Instance find(Guid id) => _settings.Instances.FirstOrDefault(i => i.Id == id);
    }
}
