/*
 * Returns the setting template for one capability of one provider, searched among the injected
 * provider modules. The module is chosen by provider id, then the capability by id within that
 * module's provider. An unknown provider becomes a 404, while an unknown capability still succeeds
 * with the provider id and null Settings. Nothing is awaited, so both results are wrapped in
 * completed tasks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Payments;
using PriraTor.WebApps.Payments.Modules;
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    public class GetProviderCapabilityTemplateRequestHandler : IRequestHandler<GetProviderCapabilityTemplateRequest
        , ProviderCapabilityTemplateResponse>
    {
        private readonly IEnumerable<IProviderModule> _modules;

        public GetProviderCapabilityTemplateRequestHandler(IEnumerable<IProviderModule> modules)
        {
            _modules = modules;
        }

        public Task<ProviderCapabilityTemplateResponse> Handle(GetProviderCapabilityTemplateRequest request,
            CancellationToken cancellationToken)
        {
            var providerModule = getProviderModule(request.ProviderId);
            var capability = getCapability(request.CapabilityId, providerModule);
            // A null capability is not an error: the caller gets a response whose Settings is null
            // rather than an empty array.
            if (capability != null)
                return Task.FromResult(new ProviderCapabilityTemplateResponse
                {
                    ProviderId = providerModule.Provider.Id,
                    Settings = SettingTemplateMapper.Map(capability.GetCapabilitySettings()).ToArray()
                });
            return Task.FromResult(new ProviderCapabilityTemplateResponse
            {
                ProviderId = providerModule.Provider.Id,
                Settings = null
            });
        }

        private static IProviderCapability getCapability(string capabilityId,
            IProviderModule providerModule) =>
            providerModule.Provider.Capabilities.FirstOrDefault(c => c.Id == capabilityId);

        private IProviderModule getProviderModule(string providerId)
        {
            // If two modules report the same provider id, the first one in injection order is
            // used.
            var module = _modules.FirstOrDefault(m => m.Provider.Id == providerId);
            if (module == null) throw new HttpResponseException(HttpStatusCode.NotFound);
            return module;
        }
    }
}
