/*
 * Answers a request for one provider's description and capability list. It awaits the provider
 * service's lookup for the requested id and copies the result into a response model. Each
 * capability is reduced to its id, name, description and whether it can charge.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Payments;
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    public class GetProviderCapabilitiesHandler : IRequestHandler<GetProviderCapabilitiesRequest
        , ProviderCapabilitiesResponse>
    {
        private readonly IPaymentProviderService _providerService;

        public GetProviderCapabilitiesHandler(IPaymentProviderService providerService)
        {
            _providerService = providerService;
        }

        public async Task<ProviderCapabilitiesResponse> Handle(GetProviderCapabilitiesRequest request,
            CancellationToken cancellationToken)
        {
            var provider = await _providerService.GetProvider(request.ProviderId);
            return createModel(provider);
        }

        /// <summary>
        /// The provider's members are read directly with no null handling, so the lookup has to
        /// yield a provider for the requested id.
        /// </summary>
        private ProviderCapabilitiesResponse createModel(IProvider provider) => new ProviderCapabilitiesResponse
        {
            Provider = new ProviderSummaryModel
            {
                Id = provider.Id,
                Name = provider.Name,
                Description = provider.Description,
                Website = provider.Website
            },
            Capabilities = provider.Capabilities.Select(capability => new ProviderCapability
            {
                Id = capability.Id,
                Name = capability.Name,
                Description = capability.Description,
                CanCharge = capability.CanCharge
            }).ToArray()
        };
    }
}
