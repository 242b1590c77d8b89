/*
 * Asks a freshly created integrations client for its integrations and maps each one into an
 * IntegrationType. The mapped sequence is kept in a field, which Clear resets to null.
 */
using PriraTor.WebApps.Integrations.EIS;
using WelroMex.Models.Shared;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.Integrations
{
    class IntegrationsTypeCache
    {
        private readonly System.Func<ClientFactory> _clientFactory;

        public IntegrationsTypeCache(System.Func<ClientFactory> clientFactory)
        {
            _clientFactory = clientFactory;
        }
        private IEnumerable<IIntegrationType> _cache = null;
        public async Task<IEnumerable<IIntegrationType>> GetTypes(CancellationToken ct, bool forceRefresh = false)
        {
            // The factory is invoked on every call, so each call gets a new client.
            var connectorsClient = _clientFactory()
                .CreateIntegrationsClient();

            var result = await connectorsClient.GetIntegrationsAsync(null, ct);

            // Select is deferred, so this mapping runs each time the returned sequence is
            // enumerated, and a null Supports flag makes .Value throw at that point.
            _cache = result.Select(conn => new IntegrationType()
            {
                DisplayName = conn.DisplayName,
                Id = conn.Id,
                Browsable = conn.SupportsBrowse.Value,
                Lookupable = conn.SupportsLookup.Value,
                Searchable = conn.SupportsSearch.Value,
                Uploadable = conn.SupportsUpload.Value
            });

            return _cache;
        }

        public void Clear()
        {
            _cache = null;
        }
    }
}
