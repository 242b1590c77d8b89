using System;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.Integrations
{
    /// <summary>
    /// Makes clients of the integration service at the configured endpoint with the site's API
    /// key. Both are read when a client is made, so settings changed since are used and a missing
    /// endpoint only fails the call that needs it.
    /// </summary>
    public class ClientFactory
    {
        private readonly Func<Endpoint> _endpoint;
        private readonly Func<ApiKeyAuthorisation> _apiKey;

        public ClientFactory(Func<Endpoint> endpoint, Func<ApiKeyAuthorisation> apiKey)
        {
            _endpoint = endpoint;
            _apiKey = apiKey;
        }

        public IntegrationServicesClient CreateIntegrationsClient()
        {
            return new IntegrationServicesClient(_endpoint().BaseUrl, _apiKey().Key);
        }
    }
}
