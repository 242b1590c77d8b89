/*
 * ASP.NET Web API controller that serves three GET endpoints under api/monitoring and does no work
 * of its own beyond shaping responses. Each action builds a MediatR request from its route and
 * query values plus the caller's User, awaits the handler and returns the result. The two lookup
 * actions wrap their result in a 200 OK. The download action sends two requests in turn, one for
 * file information and one for the data stream, and joins them into a raw HTTP response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.WebAPI.Swagger.Filters;
using WelroMex.API.Pages.Monitoring.Models;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Pages.Monitoring
{
	/// <summary>
	/// Routes below combine with this prefix, for example api/monitoring/pages/{pageId}/observees.
	/// </summary>
	[RoutePrefix("api/monitoring")]
	public class MonitoringController : ApiController
	{
		/// <summary>
		/// Every action sends its request through this mediator and nothing else, so the handlers
		/// hold all the logic.
		/// </summary>
		private readonly IMediator _mediator;

		public MonitoringController(IMediator mediator)
		{
			_mediator = mediator;
		}

		[HttpGet]
		[Route("pages/{pageId}/observees/{observeeId}")]
		[SwaggerResponse(HttpStatusCode.OK, "Successfully got all observee node children", typeof(ObserveeNode))]
		public async Task<IHttpActionResult> GetObserveeNode(string pageId, string observeeId, [FromUri]string nodeId = null)
		{
			// nodeId is an optional query value; when it is omitted, null is passed to the handler
			// as is.
			var node = await _mediator.Send(new WelroMex.API.Pages.Monitoring.Requests.GetObserveeNode.Request(pageId, observeeId, nodeId, User));
            return Ok(node);
		}

        [HttpGet]
		[Route("pages/{pageId}/observees")]
		[SwaggerResponse(HttpStatusCode.OK, "Successfully got all observees for page", typeof(NodeSummary[]))]
		public async Task<IHttpActionResult> GetObservees(string pageId)
		{
			var observees = await _mediator.Send(new WelroMex.API.Pages.Monitoring.Requests.GetObservees.Request(pageId, User));
            return Ok(observees);
		}

		[HttpGet]
		[SwaggerFileResponse(HttpStatusCode.OK, "Found file, and is downloading")]
		[Route("pages/{pageId}/observees/{observeeId}/download")]
		public async Task<IHttpActionResult> GetFile(string pageId, string observeeId, [FromUri]string fileId)
		{
			// Only a missing fileId is rejected here; an empty value is passed on.
			if (fileId == null)
			{
				return BadRequest("Node Id is required");
			}

			// Information is fetched first because its Name becomes the attachment file name.
			var info = await _mediator.Send(new WelroMex.API.Pages.Monitoring.Requests.GetFileInformation.Request(pageId, observeeId, fileId, User));

			// The stream is handed to StreamContent, which disposes it along with the response
			// content, so it is not disposed here.
			var stream = await _mediator.Send(new WelroMex.API.Pages.Monitoring.Requests.GetFileData.Request(pageId, observeeId, fileId, User));

			// Octet-stream with an attachment disposition makes browsers save the file instead of
			// rendering it.
			var httpResponseMessage = new HttpResponseMessage(HttpStatusCode.OK)
			{
				Content = new StreamContent(stream)
				{
					Headers =
					{
						ContentType = new MediaTypeHeaderValue("application/octet-stream"),
						ContentDisposition = new ContentDispositionHeaderValue("attachment")
						{
							FileName = info.Name
						}
					}
				},
				StatusCode = HttpStatusCode.OK
			};

			// ResponseMessage returns the prebuilt message unchanged, skipping content negotiation
			// so the file headers are kept.
			return ResponseMessage(httpResponseMessage);
		}
	}
}
