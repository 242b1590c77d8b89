/*
 * Handles RIA file uploads in two authorized steps: a POST to upload creates an upload target from
 * the request model, then a POST to upload/{uploadId}/data streams the raw request body into that
 * target.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.New_Business.Commands.Pages.RIA;
using WelroMex.WebAPI.Commands.Pages.RIA;
using WelroMex.WebAPI.Models.Page.Request;
using WelroMex.WebAPI.Models.Pages.RIA.Response;
using MediatR;
using Swashbuckle.Swagger.Annotations;
using static WelroMex.SwaggerConfig;

namespace WelroMex.WebAPI.Controllers.pages
{
    [RoutePrefix("api/page/ria")]
    public class RIAController : ApiController
    {
        private readonly IMediator _mediator;

        public RIAController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [Route("upload"), HttpPost, Authorize]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully generated upload target definition. Can now accept binary data.", typeof(PostCreateUploadResponseModel))]
        public async Task<IHttpActionResult> Upload([FromBody]PostCreateUploadRequestModel request, CancellationToken ct)
        {
            var command = new PostCreateUploadCommand(request);
            var response = await _mediator.Send(command, ct);
            return Ok(response);
        }

        [Route("upload/{uploadId}/data"), HttpPost, Authorize]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully provided binary data for specified upload ID")]
        [HideInDocs]
        public async Task<IHttpActionResult> UploadData(string uploadId, CancellationToken ct)
        {
            // Reads the body as a raw stream rather than model-binding it, so binary content
            // passes to the command unchanged.
            var command = new PostUploadDataCommand(uploadId, await Request.Content.ReadAsStreamAsync());
            var response = await _mediator.Send(command, ct);
            // The cast gives both branches of the conditional the common type IHttpActionResult,
            // since OkResult and InternalServerErrorResult differ; an upload not accepted becomes
            // a 500.
            return response.Accepted ? Ok() as IHttpActionResult : InternalServerError();
        }
    }
}
