/*
 * Exposes administrator-only HTTP endpoints that read, update and create monitor page
 * configurations, forwarding each call to MediatR requests. Update and create both send a write
 * request and then read the page back, so the response always reflects what the handlers stored.
 * Any exception from either of those two sends becomes a 400 response carrying the exception
 * message. GetPage has no catch, so its failures go to the framework's normal error handling.
 */
namespace WelroMex.API.Administration.Pages.Monitor
{
    using System;
    using MediatR;
    using Models;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http;
    using Swashbuckle.Swagger.Annotations;

    /// <summary>
    /// The Authorize attribute applies to every action, so callers must hold the role named here.
    /// </summary>
    [RoutePrefix("api/administration/monitor"), Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdministrationPageMonitorController : ApiController
    {
        private readonly IMediator _mediator;
        
        public AdministrationPageMonitorController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet, Route("page/{id}", Name = "GetMonitorPageConfiguration")]
        [SwaggerResponse(HttpStatusCode.OK, "Found page, and settings", typeof(MonitorPage))]
        public async Task<IHttpActionResult> GetPage(string id, CancellationToken cancellationToken)
        {
            // The route id goes to the read request as is.
            var model = await _mediator.Send(new Requests.GetMonitorPage.Request(id), cancellationToken);
            
            return Ok(model);
        }
        
        [HttpPut, Route("page/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Updating page settings", typeof(MonitorPage))]
        public async Task<IHttpActionResult> UpdatePage(string id, [FromBody] MonitorPage page, CancellationToken cancellationToken)
        {
            try
            {
                await _mediator.Send(new Requests.UpdateMonitorPage.Request(id, page), cancellationToken);

                // The read-back uses the Id in the body rather than the route id, so when the two
                // differ the returned page is the one named in the body.
                var model = await _mediator.Send(new Requests.GetMonitorPage.Request(page.Id), cancellationToken);

                return Ok(model);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }
        
        [HttpPost, Route("page")]
        [SwaggerResponse(HttpStatusCode.OK, "Created page, and returns Id", typeof(MonitorPage))]
        public async Task<IHttpActionResult> CreatePage([FromBody] MonitorPage page, CancellationToken cancellationToken)
        {
            try
            {
                await _mediator.Send(new Requests.CreateMonitorPage.Request(page), cancellationToken);
                
                // Reads back by the Id carried on the posted object, so the returned model depends
                // on that Id being known once the create request completes.
                var model = await _mediator.Send(new Requests.GetMonitorPage.Request(page.Id), cancellationToken);

                return Ok(model);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }
    }
}
