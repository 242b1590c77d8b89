/*
 * Answers a browse request for one node of an integration bound to a page field. After the shared
 * setup steps it fetches the node's details, then its children, and returns both in a
 * BrowseChildrenResultsModel. The fetched NodeDetails and NodeChilden are exposed as properties
 * and read by later steps, so GetNode must run before GetNodeChildren, and both must run before
 * MarshalResponse.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.IntegrationServices.Client;
using WelroMex.Injection;
using WelroMex.WebAPI.Models.Page.Response;
using WelroMex.Interfaces.Services;

// ReSharper disable once CheckNamespace
namespace WelroMex.WebAPI.Actions.Page
{
    public sealed class GetIntegrationBrowseNodeAction : IntegrationBrowseAction
    {
        private readonly IIntegrationService _integrationService;

        public GetIntegrationBrowseNodeAction(
            string fieldId, 
            string pageId, 
            string nodeId,
            IPageService pageService, 
            IAuthenticationService authenticationService, 
            IIntegrationService integrationService) : 
            base(fieldId, pageId, pageService, authenticationService, integrationService)
        {
            _integrationService = integrationService;
            AddAction(GetIntegration);
            AddAction(InitialiseInjector);
            AddAction(GetFieldSettings);
            AddAction(GetAction);
            AddAction(RecoverSessionCredentials);
            AddAction(GetClientAuthorisation);
            // The lambda captures nodeId. The factory lets nodeId default to null, and that null
            // is passed to the service as it is.
            AddAction(ct => GetNode(ct, nodeId));
            AddAction(GetNodeChildren);
            AddAction(MarshalResponse);
        }

        private Task<HttpResponseMessage> GetAction(CancellationToken arg)
        {
            // ActionId is taken from the field's connector action and passed to both service
            // calls.
            ActionId = CastField.ConnectorAction;

            return null;
        }


        public string ActionId { get; set; }

        private async Task<HttpResponseMessage> GetNodeChildren(CancellationToken ct)
        {
            try
            {
                // Children are requested for the id returned in NodeDetails rather than the raw
                // nodeId argument, so this step depends on GetNode having stored a result.
                NodeChilden = await
                    _integrationService.GetNodeChildren(Integration, IntegrationSettings, NodeDetails.Node.Id, ct, Overrides, Injector, ClientAuthorisation, ActionId);
            }
            catch (Exception)
            {
                throw;
            }

            return null;
        }

        public GetNodeChildrenResponse NodeChilden { get; private set; }

        private async Task<HttpResponseMessage> GetNode(CancellationToken ct, string nodeId)
        {

            try
            {
                 NodeDetails = await
                    _integrationService.GetNodeDetails(Integration, IntegrationSettings, nodeId, ct, Overrides, Injector, ClientAuthorisation, ActionId);
            }
            catch (WelroMex.Integrations.Exceptions.UnauthorisedIntegrationException)
            {
                // An unauthorised integration ends the request with an unauthorised response
                // asking for credentials; other exceptions propagate.
                return await Unauthorised("Access to integration is unauthorised. Please provide credentials, and try again");
            }
            catch (Exception)
            {
                throw;
            }

            return null;
        }

        public GetNodeResponse NodeDetails { get; private set; }

        private Task<HttpResponseMessage> MarshalResponse(CancellationToken ct)
        {
            // Combines the node from the first call with the display properties and children from
            // the second.
            var result = new BrowseChildrenResultsModel()
            {
                Node = NodeDetails.Node,
                Properties = NodeChilden.DisplayProperties,
                Children = NodeChilden.Children
            };

            return Task.FromResult(Ok(result));
        }

        [DelegateFactory]
        public delegate GetIntegrationBrowseNodeAction Factory(string fieldId, string pageId, string nodeId = null);
    }
}
