/*
 * Administrator-only endpoint under "administration/logs" with a single action. It sends an empty
 * GetLocalLogsRequest through the mediator and returns the handler's log entries with 200, without
 * handling exceptions itself.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.Logs.Models;
using WelroMex.API.Administration.Logs.Requests;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.Logs
{
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    [RoutePrefix("administration/logs")]
    public class AdministrationLogsController : ApiController
    {   
        private readonly IMediator _mediator;

        public AdministrationLogsController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet]
        [Route("local")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed logs", typeof(IEnumerable<LogModel>))]
        public async Task<IHttpActionResult> GetLogs(CancellationToken cancellationToken = new CancellationToken())
        {
            // The caller's token is passed on to the handler, so a client that drops the request
            // can end the log read early.
            var result = await _mediator.Send(new GetLocalLogsRequest(), cancellationToken);
            return Ok(result);
        }
    }
}
