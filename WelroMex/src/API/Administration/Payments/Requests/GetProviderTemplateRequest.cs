/*
 * Carries a provider type id so that its handler can return that provider type's configuration
 * template.
 */
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests
{
    public class GetProviderTemplateRequest : IRequest<ProviderTemplateModel>
    {
        public GetProviderTemplateRequest(string providerId)
        {
            ProviderId = providerId;
        }

        public string ProviderId { get; }
    }
}
