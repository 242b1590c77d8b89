/*
 * Lists every payment provider instance that is not flagged deleted, as summary models, in the
 * order GetAll yields them. Deleted instances remain in the repository but are filtered out here.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Payments;
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    internal class GetInstancesRequestHandler : IRequestHandler<GetInstancesRequest
        , InstanceSummaryModel[]>
    {
        private readonly IPaymentProviderInstanceRepository _paymentProvidersInstanceRepository;

        public GetInstancesRequestHandler(IPaymentProviderInstanceRepository paymentProvidersInstanceRepository)
        {
            _paymentProvidersInstanceRepository = paymentProvidersInstanceRepository;
        }

        public async Task<InstanceSummaryModel[]> Handle(GetInstancesRequest request,
            CancellationToken cancellationToken)
        {
            return _paymentProvidersInstanceRepository.GetAll()
                .Where(i => !i.Deleted)
                .Select(mapSummary)
                .ToArray();
        }

        /// <summary>
        /// Copies only the summary fields. Settings are not included, so no setting value, secret
        /// or not, leaves through this list.
        /// </summary>
        private static InstanceSummaryModel mapSummary(PaymentProviderInstance providerInstance)
        {
            return new InstanceSummaryModel
            {
                Id = providerInstance.Id.ToString(),
                Enabled = providerInstance.Enabled,
                Name = providerInstance.Name,
                Description = providerInstance.Description,
                ProviderId = providerInstance.ProviderId
            };
        }
    }
}
