/*
 * Administrator-only endpoints under administration/notifications for notification settings. GET
 * returns the current settings. The smtp and reminder POSTs wrap the same
 * AdminNotificationsSettings body in SetSmtpSettingsRequest or SetReminderSettingsRequest and
 * return the settings their handlers send back. The test POST sends a SendTestNotificationRequest
 * and returns its bool. Every action passes the cancellation token to MediatR and wraps the result
 * in 200 OK.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.Notifications.Models;
using WelroMex.API.Administration.Notifications.Requests;
using MediatR;
using Serilog;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.Notifications
{
    [RoutePrefix("administration/notifications")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdministrationNotificationsSettingsController : ApiController
    {
        private readonly IMediator _mediator;
        private readonly ILogger _logger = Log.ForContext<AdministrationNotificationsSettingsController>();

        public AdministrationNotificationsSettingsController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed notification settings", Type = typeof(AdminNotificationsSettings))]
        public async Task<IHttpActionResult> GetNotificationsSettings(CancellationToken cancellationToken = default)
        {
            var result = await _mediator.Send(new GetNotificationsSettingsRequest(), cancellationToken);
            return Ok(result);
        }

        [HttpPost]
        [Route("smtp")]
        [SwaggerResponse(HttpStatusCode.OK, "Smtp Settings saved", Type = typeof(AdminNotificationsSettings))]
        public async Task<IHttpActionResult> SetSmtpSettings(AdminNotificationsSettings settings, CancellationToken cancellationToken)
        {
            // Web API binds the request body to settings; a POST with an empty body leaves it
            // null, and the request then carries null.
            var result = await _mediator.Send(new SetSmtpSettingsRequest(settings), cancellationToken);
            return Ok(result);
        }

        [HttpPost]
        [Route("reminder")]
        [SwaggerResponse(HttpStatusCode.OK, "Reminder Settings saved", Type = typeof(AdminNotificationsSettings))]
        public async Task<IHttpActionResult> SetReminderSettings(AdminNotificationsSettings settings, CancellationToken cancellationToken)
        {
            // The same model type as the smtp route is posted here; only the request type differs.
            var result = await _mediator.Send(new SetReminderSettingsRequest(settings), cancellationToken);
            return Ok(result);
        }

        [HttpPost]
        [Route("test")]
        [SwaggerResponse(HttpStatusCode.OK, "Test email sent", Type = typeof(bool))]
        public async Task<IHttpActionResult> TestNotifications(AdminNotificationsSettings settings, CancellationToken cancellationToken)
        {
            // The posted settings, including TestEmailAddress, reach the handler with the request,
            // and its bool is returned unchanged.
            var result = await _mediator.Send(new SendTestNotificationRequest(settings), cancellationToken);
            return Ok(result);
        }
    }
}
