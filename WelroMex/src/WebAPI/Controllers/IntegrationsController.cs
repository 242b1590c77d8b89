/*
 * Exposes three integration endpoints under the api/integrations prefix. Each endpoint asks the
 * injected action factory for an action, binds it to the current ActionContext through
 * RespondingTo, and returns it as the result, so Web API then runs its ExecuteAsync to build the
 * reply. The controller holds no logic of its own beyond routing and parameter binding.
 */
using System.Net;
using System.Web.Http;
using WelroMex.WebAPI.Actions;
using WelroMex.WebAPI.Models.Integrations;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.WebAPI.Controllers
{
    [RoutePrefix("api/integrations")]
    public class IntegrationsController : ApiController
    {
        private readonly IntegrationsActionFactory _integrationsActionFactory;

        public IntegrationsController(IntegrationsActionFactory integrationsActionFactory)
        {
            _integrationsActionFactory = integrationsActionFactory;
        }

        [HttpGet]
        [Route("{instanceId}/authorisationParams")]
        [SwaggerResponse(HttpStatusCode.OK, null, typeof(GetAuthorisationParamsResponseModel))]
        public IHttpActionResult GetAuthorisationParams(string instanceId)
        {
            return _integrationsActionFactory.GetAuthorisationParamsAction(instanceId).RespondingTo(ActionContext);
        }

        [HttpPut]
        [Route("{instanceId}/credentials")]
        public IHttpActionResult PutCredentials(string instanceId, [FromBody] IntegrationCredentialsModel request)
        {
            return _integrationsActionFactory.PutCredentialsAction(instanceId, request).RespondingTo(ActionContext);
        }

        [HttpGet]
        [Route("oAuthCallback")]
        public IHttpActionResult AuthCallback()
        {
            return _integrationsActionFactory.OAuthCallbackAction().RespondingTo(ActionContext);
        }
    }

    public class IntegrationCredentialsModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
