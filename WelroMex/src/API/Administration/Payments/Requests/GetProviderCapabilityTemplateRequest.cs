/*
 * Pairs a provider type id with one of its capability ids, both raw route strings, so the handler
 * can return the template for that single capability.
 */
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests
{
    public class GetProviderCapabilityTemplateRequest : IRequest<ProviderCapabilityTemplateResponse>
    {
        public GetProviderCapabilityTemplateRequest(string providerId, string capabilityId)
        {
            ProviderId = providerId;
            CapabilityId = capabilityId;
        }

        public string ProviderId { get; }
        public string CapabilityId { get; }
    }
}
