/*
 * Returns one payment provider instance for editing. The instance is looked up by the GUID string
 * in the request, and its stored setting values are returned with secret values blanked. A missing
 * instance is logged and turned into a 404. Otherwise the instance is copied into the model, and
 * its settings are checked against the provider's connection-setting template, which is fetched
 * asynchronously from the provider service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Administration.Payments;
using PriraTor.WebApps.Payments;
using PriraTor.WebApps.Payments.Settings;
using WelroMex.API.Administration.Payments.Models;
using MediatR;
using Serilog;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    public class GetInstanceRequestHandler : IRequestHandler<GetInstanceRequest, InstanceConfigurationModel>
    {
        private readonly IPaymentProviderInstanceRepository _instanceRepository;
        private readonly IPaymentProviderService _paymentProviderService;
        private readonly ILogger _logger = Log.ForContext<GetInstanceRequestHandler>();


        public GetInstanceRequestHandler(IPaymentProviderInstanceRepository instanceRepository,
            IPaymentProviderService paymentProviderService)
        {
            _instanceRepository = instanceRepository;
            _paymentProviderService = paymentProviderService;
        }

        public Task<InstanceConfigurationModel> Handle(GetInstanceRequest request,
            CancellationToken cancellationToken)
        {
            var instanceId = request.InstanceId;
            // Guid.Parse throws FormatException on text that is not a GUID, so a malformed id
            // fails before the repository is ever asked.
            var instance = _instanceRepository.Get(System.Guid.Parse(instanceId));
            if (instance == null)
            {
                _logger.Warning("Could not find instance {instanceId}", instanceId);
                // Handle is not async, so this is thrown directly from the call instead of through
                // the returned task.
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return mapModel(instance);
        }

        private async Task<InstanceConfigurationModel> mapModel(PaymentProviderInstance instance) =>
            new InstanceConfigurationModel
            {
                Id = instance.Id.ToString(),
                Name = instance.Name,
                Description = instance.Description,
                ProviderId = instance.ProviderId,
                Settings = (await getInstanceSettings(instance)).ToArray()
            };

        private async Task<IEnumerable<SettingValue>> getInstanceSettings(PaymentProviderInstance instance)
        {
            var template = await _paymentProviderService.GetConnectionSettings(instance.ProviderId);
            return instance.Settings.Select(setting =>
            {
                // Stored settings are matched to the template by Id. A stored entry with no
                // template match gets null here, and the check below then falls back to its own
                // Secret flag.
                var templateSetting = template.FirstOrDefault(t => t.Id == setting.Id);
                return new SettingValue
                {
                    Id = setting.Id,
                    Value = templateSetting is SecretProviderSetting || setting.Secret ? null : setting.Values
                };
            });
        }
    }
}
