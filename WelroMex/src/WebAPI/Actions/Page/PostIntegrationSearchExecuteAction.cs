/*
 * Runs a search against an integration bound to a page field. Shared setup steps resolve the
 * integration, field settings, connector action id and credentials. ExecuteSearch then sends the
 * request's constraints, mode and type to the integration service, and MarshalResponse wraps the
 * stored SearchResponse. The request reaches ExecuteSearch through a lambda captured in the
 * constructor.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.IntegrationServices.Client;
using WelroMex.Integrations;
using WelroMex.WebAPI.Models.Page.Request;
using WelroMex.WebAPI.Models.Page.Response;
using WelroMex.Interfaces.Services;

// ReSharper disable once CheckNamespace
namespace WelroMex.WebAPI.Actions.Page
{
    public class PostIntegrationSearchExecuteAction : IntegrationSearchAction
    {
        private readonly IIntegrationService _integrationService;

        /// <summary>
        /// Null until ExecuteSearch succeeds; MarshalResponse reads it.
        /// </summary>
        private SearchResponse _results;
        public string ActionId { get; set; }

        public PostIntegrationSearchExecuteAction(string pageId, string fieldId, PostExecuteSearchRequestModel request,
            IPageService pageService, IAuthenticationService authenticationService, IIntegrationService integrationService) : 
            base(pageId, fieldId, pageService, authenticationService, integrationService)
        {
            _integrationService = integrationService;
            AddAction(GetIntegration);
            AddAction(InitialiseInjector);
            AddAction(GetFieldSettings);
            AddAction(GetAction);
            AddAction(RecoverSessionCredentials);
            AddAction(GetClientAuthorisation);
            AddAction(ct => ExecuteSearch(ct, request));
            AddAction(MarshalResponse);
        }

        private Task<HttpResponseMessage> GetAction(CancellationToken arg)
        {
            ActionId = CastField.ConnectorAction;

            return null;
        }

        private async Task<HttpResponseMessage> ExecuteSearch(CancellationToken ct,
            PostExecuteSearchRequestModel request)
        {
            // Each request constraint is copied into a client SearchConstraint with the same field
            // id, operator and value. Select is deferred, so the copy happens when the service
            // enumerates the sequence.
            var constraints = request.Constraints
                .Select(c => new SearchConstraint() { FieldId = c.FieldId, Operator = c.Operator, Value = c.Value });
            // The request's Mode is sent as the query operator.
            var queryOperator = request.Mode;
            var type = request.Type;
            // pageToken is always null here, so the service is asked without a continuation token.
            string pageToken = null;

            try
            {
                _results = await
                    _integrationService.PostExecuteSearch(Integration, IntegrationSettings, ct, constraints, queryOperator, type, Injector, pageToken, Overrides, ClientAuthorisation, ActionId);
            }
            catch (WelroMex.Integrations.Exceptions.UnauthorisedIntegrationException)
            {
                // An unauthorised integration ends the request with an unauthorised response; any
                // other exception propagates.
                return await Unauthorised("Access to integration is unauthorised. Please provide credentials, and try again");
            }
            catch (Exception)
            {
                throw;
            }

            return null;
        }

        private Task<HttpResponseMessage> MarshalResponse(CancellationToken arg)
        {
            try
            {
                // Wraps the stored results; exceptions are rethrown unchanged.
                var response = new PostSearchExecuteResponseModel(_results);
                return Task.FromResult(Ok(response));
            }
            catch (Exception)
            {
                throw;
            }
        }

        public delegate PostIntegrationSearchExecuteAction Factory(string pageId, string fieldId,
            PostExecuteSearchRequestModel request);
    }
}
