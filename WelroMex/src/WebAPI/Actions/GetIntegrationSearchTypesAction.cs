/*
 * Answers a request for an integration's search types for one page field. It queues steps that
 * resolve the integration, its injector, the field settings, the connector action id and the
 * client credentials, then fetches the types and wraps them in a response model. State passes
 * between steps through inherited members and through ActionId and _results, so the queue order
 * matters.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.IntegrationServices.Client;
using WelroMex.Injection;
using WelroMex.WebAPI.Models.Page.Response;
using WelroMex.Interfaces.Services;

// ReSharper disable once CheckNamespace
namespace WelroMex.WebAPI.Actions
{
    public sealed class GetIntegrationSearchTypesAction : Page.IntegrationSearchAction
    {
        private readonly IIntegrationService _integrationService;

        public string ActionId { get; set; }

        public GetIntegrationSearchTypesAction(
            string pageId, 
            string fieldId,
            IPageService pageService, 
            IAuthenticationService authenticationService, 
            IIntegrationService integrationService) : 
            base(pageId, fieldId, pageService, authenticationService, integrationService)
        {
            _integrationService = integrationService;
            // GetAction is queued after GetFieldSettings and reads CastField. GetSearchTypes uses
            // the values set by every earlier step.
            AddAction(GetIntegration);
            AddAction(InitialiseInjector);
            AddAction(GetFieldSettings);
            AddAction(GetAction);
            AddAction(RecoverSessionCredentials);
            AddAction(GetClientAuthorisation);
            AddAction(GetSearchTypes);
            AddAction(MarshalResponse);
        }

        private Task<HttpResponseMessage> GetAction(CancellationToken arg)
        {
            ActionId = CastField.ConnectorAction;

            // Null is what each step here returns after doing its work; only MarshalResponse
            // produces a response.
            return null;
        }

        private Task<HttpResponseMessage> MarshalResponse(CancellationToken ct)
        {
            var response = new GetIntergrationSearchTypesResponseModel(_results);
            return Task.FromResult(Ok(response));
        }

        /// <summary>
        /// Stays null until GetSearchTypes has run.
        /// </summary>
        private IEnumerable<SearchType> _results = null;

        private async Task<HttpResponseMessage> GetSearchTypes(CancellationToken ct)
        {
            try
            {
                // Any failure from the service propagates unchanged.
                _results = await _integrationService.GetIntegrationSerarchTypes(Integration, IntegrationSettings, ct, Injector, Overrides, ClientAuthorisation, ActionId);
            }
            catch (Exception)
            {
                throw;
            }

            return null;
        }

        [DelegateFactory]
        public delegate GetIntegrationSearchTypesAction Factory(string pageId, string fieldId);
    }
}
