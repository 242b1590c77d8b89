/*
 * Creates a payment provider instance. It first checks with the provider service that the
 * requested provider type exists, then fetches that type's connection settings and combines them
 * with the submitted settings through InstanceSettingMapper. It stores the new instance as
 * enabled, reads it back by the id the repository returns, and maps it to a summary. An unknown
 * provider stops the request with a 400 before anything is stored. The repository and provider
 * service are injected, and the logger is scoped to this class.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Administration.Payments;
using PriraTor.WebApps.Payments;
using WelroMex.API.Administration.Payments.Models;
using Newtonsoft.Json;
using MediatR;
using Serilog;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    public class CreateInstanceRequestHandler : IRequestHandler<CreateInstanceRequest, InstanceSummaryModel>
    {
        private readonly IPaymentProviderInstanceRepository _paymentProvidersInstanceRepository;
        private readonly IPaymentProviderService _providerService;
        private readonly ILogger _logger = Log.ForContext<CreateInstanceRequestHandler>();

        public CreateInstanceRequestHandler(IPaymentProviderInstanceRepository paymentProvidersInstanceRepository,
            IPaymentProviderService providerService)
        {
            _paymentProvidersInstanceRepository = paymentProvidersInstanceRepository;
            _providerService = providerService;
        }

        public async Task<InstanceSummaryModel> Handle(CreateInstanceRequest instanceRequest,
            CancellationToken cancellationToken)
        {
            _logger.Information("Creating new payment provider instance");

            var instance = instanceRequest.Provider;

            // A null provider from the service counts as not existing. Throwing
            // HttpResponseException makes Web API send this 400 with its reason phrase as the
            // response, instead of a server error, and Create is never reached.
            if (!await providerExists(instance.ProviderId))
            {
                _logger.Warning("Provider {providerId} is not valid", instance.ProviderId);
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = $"Provider {instance.ProviderId} is not a valid provider"
                });
            }

            // The provider's connection settings go to the mapper together with the submitted
            // settings, and the mapper's result is what gets stored on the instance.
            var providerSettings = await _providerService.GetConnectionSettings(instance.ProviderId);

            var id = await _paymentProvidersInstanceRepository.Create(new PaymentProviderInstance
            {
                Name = instance.Name,
                Description = instance.Description,
                Enabled = true,
                ProviderId = instance.ProviderId,
                Settings = InstanceSettingMapper.MapSettings(instance.Settings, providerSettings)
            });
            
            _logger.Information("Provider instance {instanceId} created. Returning to user", id);

            // The instance is read back from the repository by its new id, so the summary reflects
            // the stored record rather than the submitted model.
            var paymentInstanceCreated = _paymentProvidersInstanceRepository.Get(id);
            

            return mapSummary(paymentInstanceCreated);
        }

        

        /// <summary>
        /// Returns true only when GetProvider yields a non-null provider. The verbose log
        /// destructures the whole provider object through the @ operator.
        /// </summary>
        private async Task<bool> providerExists(string providerId)
        {
            var provider = await _providerService.GetProvider(providerId);
            {
                if (provider != null)
                {
                    _logger.Debug("Provider {providerId} checked, and exists", provider.Id);
                    _logger.Verbose("Provider: {@provider}", provider);

                    return true;
                }

                _logger.Debug("Provider check failed. Provider {providerId} does not exist", providerId);
                return false;
            }
        }

        /// <summary>
        /// Id is converted with ToString, so the summary exposes it as a string, like the ids taken
        /// from routes.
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
