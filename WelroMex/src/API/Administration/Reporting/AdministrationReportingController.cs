/*
 * Serves one GET endpoint, open only to the administrator role, that copies its query-string
 * options into a GetReport Request, sends it through the mediator and returns the handler's result
 * with 200 OK.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.Reporting.Models;
using static WelroMex.API.Administration.Reporting.Requests.GetReport;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.Reporting
{
    /// <summary>
    /// Prefix is "administration/reporting", unlike the quota controller's
    /// "api/administration/quota"; a change here moves the public URL.
    /// </summary>
    [RoutePrefix("administration/reporting")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdministrationReportingController : ApiController
    {
        private readonly IMediator _mediator;

        public AdministrationReportingController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// Every parameter is optional: the dates come in as raw strings that default to empty, and
        /// skip, take, orderBy and filter stay null when absent. This method parses and checks none
        /// of them and passes them on as given.
        /// </summary>
        [HttpGet]
        [Route("report")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed report", typeof(ReportSheet))]
        public async Task<IHttpActionResult> GenerateReport(
            [FromUri] string fromDate = "",
            [FromUri] string toDate = "",
            [FromUri] int? skip = null,
            [FromUri] int? take = null,
            [FromUri] bool ascending = false,
            [FromUri] string orderBy = null,
            [FromUri] Guid? filter = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // The caller's cancellation token goes along with the send, unlike the quota handlers,
            // which do not pass theirs on.
            var model = await _mediator.Send(new Request
            {
                FromDate = fromDate, ToDate = toDate, Skip = skip, Take = take, Ascending = ascending, OrderBy = orderBy, Filter = filter
            }, cancellationToken);
            return Ok(model);
        }
    }
}
