/*
 * Lists all providers known to the payment provider service as summary models with id, name,
 * description and website.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Payments;
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    public class GetProvidersRequestHandler : IRequestHandler<GetProvidersRequest
        , ProviderSummaryModel[]>
    {
        private readonly IPaymentProviderService _paymentProviderService;

        public GetProvidersRequestHandler(IPaymentProviderService paymentProviderService)
        {
            _paymentProviderService = paymentProviderService;
        }

        public async Task<ProviderSummaryModel[]> Handle(GetProvidersRequest request,
            CancellationToken cancellationToken)
        {
            // The awaited provider list is projected and copied with ToArray, so the response is a
            // fixed snapshot. An empty provider list yields an empty array.
            return (await _paymentProviderService.GetProviders())
                .Select(provider => new ProviderSummaryModel
                {
                    Id = provider.Id,
                    Name = provider.Name,
                    Description = provider.Description,
                    Website = provider.Website
                }).ToArray();
        }
    }
}
