/*
 * Handles the upload template request by asking the integration service for its default-properties
 * template for the instance and optional action. It then copies the template's parts into an
 * IntegrationUploadTemplate. MediatR resolves this handler by request type, with the service
 * injected.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.Integrations.Models;
using PriraTor.WebApps.Integrations.EIS;
using MediatR;

/**
 * Fetches the upload template used for uploading.
 *
 * Example request
 * GET /administration/integrations/instances/my_feature_integration/upload/template
 */
namespace WelroMex.API.Administration.Integrations.Query
{
    public class GetIntegrationUploadTemplateQueryHandler : IRequestHandler<GetIntegrationUploadTemplateQuery, IntegrationUploadTemplate>
    {
        private readonly IIntegrationService _integrations;

        public GetIntegrationUploadTemplateQueryHandler(IIntegrationService integrations)
        {
            _integrations = integrations;
        }

        public async Task<IntegrationUploadTemplate> Handle(GetIntegrationUploadTemplateQuery request, CancellationToken cancellationToken)
        {
            // The two middle arguments are passed as null; only the instance ID, action ID and
            // token come from the request.
            var template = await _integrations.GetUploadDefaultPropertiesTemplate(request.IntegrationId, null, null, request.ActionId, cancellationToken);
            // Three members are renamed: CustomSettings becomes Custom, UploadSettings becomes
            // Upload and AllowUserFields becomes AllowUser. The rest keep their names, and a null
            // template throws here.
            return new IntegrationUploadTemplate
            {
                InstanceId = template.InstanceId,
                BuiltIn = template.BuiltIn,
                Custom = template.CustomSettings,
                Upload = template.UploadSettings,
                AllowUser = template.AllowUserFields,
                FieldTypes = template.FieldTypes
            };
        }
    }
}
