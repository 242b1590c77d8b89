/*
 * Exposes administrator-only HTTP endpoints that list, reorder, enable, disable, delete and clone
 * app pages, and that read and save page groups and list modules. Each action does no work of its
 * own. It builds one request object from route or body values, sends it through the injected
 * mediator with the caller's cancellation token, and returns the handler's result as a 200
 * response. No action catches exceptions, so anything a handler throws reaches the Web API
 * pipeline unchanged.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.AppPages.Models;
using WelroMex.API.Administration.AppPages.Requests;
using WelroMex.API.Administration.License.Models;
using WelroMex.Models.Administration.Pages;
using MediatR;
using Serilog;
using Serilog.Core;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.AppPages
{
    /// <summary>
    /// Every action inherits this role requirement and the "administration/apps" prefix, so the
    /// "pages/order" route resolves to "administration/apps/pages/order".
    /// </summary>
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    [RoutePrefix("administration/apps")]
    public class AdministrationAppPagesController : ApiController
    {
        /// <summary>
        /// Supplied by the dependency container and used by every action to reach the handlers.
        /// </summary>
        private readonly IMediator _mediator;
        private readonly ILogger _logger =  Log.ForContext<AdministrationAppPagesController>();

        public AdministrationAppPagesController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// Web API binds this token to the incoming request, so an aborted call can stop the
        /// handler. The default value only matters when the action is invoked directly.
        /// </summary>
        [HttpGet]
        [Route("pages")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed pages", typeof(List<AppPageModel>))]
        public async Task<IHttpActionResult> GetAppPages(CancellationToken cancellationToken = new CancellationToken())
        {
            var apps = await _mediator.Send(new GetAppPagesRequest(),
                cancellationToken);
            return Ok(apps);
        }

        /// <summary>
        /// Returns the module list as ModuleModel entries from the License models namespace, passed
        /// through without change.
        /// </summary>
        [HttpGet]
        [Route("modules")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed App Page modules", typeof(List<ModuleModel>))]
        public async Task<IHttpActionResult> GetAppPageModules(CancellationToken cancellationToken = new CancellationToken())
        {
            var modules = await _mediator.Send(new GetAppPageModulesRequest(),
                cancellationToken);
            return Ok(modules);
        }
        /// <summary>
        /// GET and POST share the "pageGroups" route and differ only by verb: this one reads the
        /// configuration, the next one saves it.
        /// </summary>
        [HttpGet]
        [Route("pageGroups")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed App Page modules", typeof(AdminAppPageGroupsModel))]
        public async Task<IHttpActionResult> GetAppPageGroups(CancellationToken cancellationToken = new CancellationToken())
        {
            var groups = await _mediator.Send(new GetAppPageGroupsRequest(),
                cancellationToken);
            return Ok(groups);
        }

        /// <summary>
        /// Sends the posted configuration whole to the handler and returns the configuration the
        /// handler replies with. If the body is missing, Web API binds config as null, and that
        /// null is passed on unchecked.
        /// </summary>
        [HttpPost]
        [Route("pageGroups")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed App Page modules", typeof(AdminAppPageGroupsModel))]
        public async Task<IHttpActionResult> SetAppPageGroups(AdminAppPageGroupsModel config, CancellationToken cancellationToken = new CancellationToken())
        {
            var groups = await _mediator.Send(new SetAppPageGroupsRequest(config),
                cancellationToken);
            return Ok(groups);
        }

        /// <summary>
        /// The body list goes to SetPagesOrderRequest as the same reference, with no check here,
        /// and the handler's resulting page list comes back in the response.
        /// </summary>
        [Route("pages/order")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, "Reorder App Pages", typeof(List<AppPageModel>))]
        public async Task<IHttpActionResult> ReorderPages(List<AppPageModel> pages, CancellationToken cancellationToken = new CancellationToken())
        {
            var result = await _mediator.Send(new SetPagesOrderRequest(pages),
                cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Enable and disable share one route and treat "disabled" as a flag resource: PUT sets it
        /// (DisablePage) and DELETE clears it (EnablePage). Both request types declare an
        /// AppPageModel reply.
        /// </summary>
        [HttpDelete]
        [Route("pages/{pageId}/disabled")]
        [SwaggerResponse(HttpStatusCode.OK, "Enabled page", typeof(bool))]
        public async Task<IHttpActionResult> EnablePage(string pageId, CancellationToken cancellationToken = new CancellationToken())
        {
            var result = await _mediator.Send(new EnablePageRequest(pageId),
                cancellationToken);
            return Ok(result);
        }

        [HttpPut]
        [Route("pages/{pageId}/disabled")]
        [SwaggerResponse(HttpStatusCode.OK, "Disabled Page", typeof(bool))]
        public async Task<IHttpActionResult> DisablePage(string pageId, CancellationToken cancellationToken = new CancellationToken())
        {
            var result = await _mediator.Send(new DisablePageRequest(pageId),
                cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// DELETE on "pages/{pageId}" removes the page itself, while DELETE on
        /// "pages/{pageId}/disabled" above only re-enables it. The body is the handler's bool.
        /// </summary>
        [HttpDelete]
        [Route("pages/{pageId}")]
        [SwaggerResponse(HttpStatusCode.OK, "Deleted page", typeof(bool))]
        public async Task<IHttpActionResult> DeletePage(string pageId, CancellationToken cancellationToken = new CancellationToken())
        {
            var result = await _mediator.Send(new DeletePageRequest(pageId),
                cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Uses POST because the call creates a new page. The handler's AppPageModel for the copy
        /// is the response body.
        /// </summary>
        [HttpPost]
        [Route("pages/{pageId}/clone")]
        [SwaggerResponse(HttpStatusCode.OK, "Cloned page", typeof(AppPageModel))]
        public async Task<IHttpActionResult> ClonePage(string pageId, CancellationToken cancellationToken = new CancellationToken())
        {
            var result = await _mediator.Send(new ClonePageRequest(pageId),
                cancellationToken);
            return Ok(result);
        }



    }
}
