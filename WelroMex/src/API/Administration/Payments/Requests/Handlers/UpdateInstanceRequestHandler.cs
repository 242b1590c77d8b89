/*
 * Applies an update request to a stored payment provider instance. It loads the instance by its
 * Guid identifier and fails with a 404 response when none is found. It then fetches the provider's
 * connection settings, copies in the new name and description, and re-enables the instance.
 * Finally it maps the submitted setting values against the connection settings, saves the instance
 * and logs the change.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Administration.Payments;
using PriraTor.WebApps.Payments;
using MediatR;
using Serilog;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    public class UpdateInstanceRequestHandler : IRequestHandler<UpdateInstanceRequest>
    {
        private readonly IPaymentProviderInstanceRepository _paymentProvidersInstanceRepository;
        private readonly IPaymentProviderService _providerService;
        private readonly ILogger _logger = Log.ForContext<UpdateInstanceRequestHandler>();

        public UpdateInstanceRequestHandler(IPaymentProviderService providerService, IPaymentProviderInstanceRepository paymentProvidersInstanceRepository)
        {
            _providerService = providerService;
            _paymentProvidersInstanceRepository = paymentProvidersInstanceRepository;
        }

        public async Task<Unit> Handle(UpdateInstanceRequest request, CancellationToken cancellationToken)
        {
            var id = request.InstanceId;
            // new Guid(id) throws on a null or malformed id before any lookup, so a bad identifier
            // never reaches the repository.
            var instance = _paymentProvidersInstanceRepository.Get(new System.Guid(id));

            if (instance is null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            var settings = await _providerService.GetConnectionSettings(instance.ProviderId);

            instance.Name = request.Instance.Name;
            instance.Description = request.Instance.Description;
            // Every update re-enables the instance, whatever its earlier state.
            instance.Enabled = true;
            instance.ProviderId = instance.ProviderId;
            instance.Settings = InstanceSettingMapper.MapSettings(request.Instance.Settings, settings);

            await _paymentProvidersInstanceRepository.Update(instance);

            _logger.Information("Provider instance {instanceId} updated. Returning to user", id);

            return Unit.Value;
        }
    }
}
