/*
 * Deletes one payment provider instance, identified by the GUID string in the request's
 * ProviderId, and returns MediatR's Unit.
 */
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Payments;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    public class RemovePaymentProviderRequestHandler : IRequestHandler<RemoveInstanceRequest, Unit>
    {
        private readonly IPaymentProviderInstanceRepository _paymentProvidersInstanceRepository;


        public RemovePaymentProviderRequestHandler(IPaymentProviderInstanceRepository paymentProvidersInstanceRepository)
        {
            _paymentProvidersInstanceRepository = paymentProvidersInstanceRepository;
        }

        public Task<Unit> Handle(RemoveInstanceRequest request,
            CancellationToken cancellationToken)
        {
            // Guid.Parse throws FormatException for text that is not a GUID. How an unknown id is
            // handled depends on the repository's Delete.
            _paymentProvidersInstanceRepository.Delete(System.Guid.Parse(request.ProviderId));
            return Unit.Task;
        }
    }
}
