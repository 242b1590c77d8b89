/*
 * Exposes administrator-only endpoints under api/administration for upload integrations. One
 * endpoint lists the integration instances whose type is uploadable. The other returns the
 * settings template for a single instance by handing the request to a per-request action built
 * from the injected factory.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Integrations.EIS;

namespace WelroMex.WebAPI.Controllers
{
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    [RoutePrefix("api/administration")]
    public class AdminController: ApiController
    {
        private readonly IIntegrationService _integrationService;
        private GetUploadIntegrationBuiltInSettingsAction.Factory _getUploadIntegrationSettingsTemplateFactory;

        public AdminController(IIntegrationService integrationService, GetUploadIntegrationBuiltInSettingsAction.Factory getUploadIntegrationSettingsTemplateFactory)
        {
            _integrationService = integrationService;
            _getUploadIntegrationSettingsTemplateFactory = getUploadIntegrationSettingsTemplateFactory;
        }

        [Route("uploadIntegrations"), HttpGet]
        public async Task<IHttpActionResult> GetUploadIntegrations(CancellationToken ct)
        {
            // The filter and the projection are lazy: they run when the result is serialized, and
            // they return only the Id, the Name and the type's display name.
            var integrations = (await _integrationService.GetInstances(ct))
                .Where(i => i.Type.Uploadable)
                .Select(i => new UploadIntegration()
                {
                    Id = i.Id,
                    Name = i.Name,
                    Type = i.Type.DisplayName
                });

            return Ok(integrations);
        }

        [Route("uploadIntegrations/{id}/template"), HttpGet]
        public IHttpActionResult GetUploadIntegrationSettingsTemplate(string id)
        {
            // The factory takes only the id. The action itself looks up the instance, checks that
            // it is uploadable and builds the template, and RespondingTo is given this request's
            // ActionContext.
            var action = _getUploadIntegrationSettingsTemplateFactory(id);

            return action.RespondingTo(ActionContext);
        }
    }
}
