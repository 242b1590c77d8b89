/*
 * MediatR request carrying an integration id and an action id, answered with an
 * IntegrationUploadTemplate by the handler registered for it.
 */
using WelroMex.API.Administration.Integrations.Models;
using MediatR;

namespace WelroMex.API.Administration.Integrations.Query
{
    public class GetIntegrationUploadTemplateQuery: IRequest<IntegrationUploadTemplate>
    {
        public string IntegrationId { get; }
        public string ActionId { get; }

        public GetIntegrationUploadTemplateQuery(string integrationId, string actionId)
        {
            IntegrationId = integrationId;
            ActionId = actionId;
        }
    }
}
