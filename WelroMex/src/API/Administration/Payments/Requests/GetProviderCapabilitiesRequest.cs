/*
 * Carries a provider type id from the capabilities route to the handler, which answers with that
 * type's capabilities.
 */
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests
{
    public class GetProviderCapabilitiesRequest : IRequest<ProviderCapabilitiesResponse>
    {
        public GetProviderCapabilitiesRequest(string providerId)
        {
            ProviderId = providerId;
        }

        public string ProviderId { get; }
    }
}
