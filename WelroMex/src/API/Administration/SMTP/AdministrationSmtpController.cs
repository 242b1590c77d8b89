/*
 * Exposes four endpoints under api/administration/smtp. Each one builds a single request object
 * from the route values and body, sends it through the mediator with the caller's cancellation
 * token and answers 200. The rule list is the only response that carries a body.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using MediatR;
using PriraTor.WebApps.SMTP;
using Swashbuckle.Swagger.Annotations;
using WelroMex.API.Administration.SMTP.Models;
using WelroMex.API.Administration.SMTP.Requests;

namespace WelroMex.API.Administration.SMTP
{
	/// <summary>
	/// Administration of the site's SMTP server: its settings, its mail rules and the retry of a received
	/// message. Every action requires the administrator role claim and forwards a MediatR request.
	/// </summary>
	[RoutePrefix("api/administration/smtp")]
	[Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
	public class AdministrationSmtpController : ApiController
	{
		private readonly IMediator _mediator;

		public AdministrationSmtpController(IMediator mediator)
		{
			_mediator = mediator;
		}

		[HttpPut]
		[Route("configuration")]
		[SwaggerResponse(HttpStatusCode.OK, "SMTP server settings saved")]
		public async Task<IHttpActionResult> UpdateServerConfiguration(ServerConfiguration configuration, CancellationToken cancellationToken)
		{
			// Returns Ok with no body once the handler finishes; any exception the handler throws
			// propagates out of the action.
			await _mediator.Send(new UpdateServerConfigurationRequest(configuration), cancellationToken);
			return Ok();
		}

		[HttpGet]
		[Route("rules")]
		[SwaggerResponse(HttpStatusCode.OK, "Successfully listed the mail rules", typeof(Rule[]))]
		public async Task<IHttpActionResult> GetRules(CancellationToken cancellationToken)
		{
			// The handler's Rule array becomes the response body, in the order the handler returns
			// it.
			return Ok(await _mediator.Send(new GetRulesRequest(), cancellationToken));
		}

		[HttpPut]
		[Route("rules/{ruleId}")]
		[SwaggerResponse(HttpStatusCode.OK, "Rule saved")]
		[SwaggerResponse(HttpStatusCode.NotFound, "Existing rule not found")]
		public async Task<IHttpActionResult> UpdateRule(string ruleId, Rule rule, CancellationToken cancellationToken)
		{
			// The 404 advertised above is not produced here; it can only come from the handler
			// failing, because this action always answers Ok once Send completes.
			await _mediator.Send(new UpdateRuleRequest(ruleId, rule), cancellationToken);
			return Ok();
		}

		[HttpPost]
		[Route("messages/{messageId}/retry")]
		[SwaggerResponse(HttpStatusCode.OK, "Held or faulted message processed again")]
		public async Task<IHttpActionResult> RetryMessage(string messageId, CancellationToken cancellationToken)
		{
			await _mediator.Send(new RetryReceivedMessage(messageId), cancellationToken);
			return Ok();
		}
	}
}
