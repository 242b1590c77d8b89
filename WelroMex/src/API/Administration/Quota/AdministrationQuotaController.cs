/*
 * Offers two GET endpoints that list quota pools, one for indexing and one for forms. Each action
 * copies its query-string options into a MediatR request and returns the handler's array with 200
 * OK. The cancellation token is passed through to the handler. In both, expired picks expired or
 * active pools, since filters by expiry, and skip and take page the sorted result.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.Quota.Models;
using WelroMex.API.Administration.Quota.Requests;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.Quota
{
    /// <summary>
    /// The role check covers both actions, so a caller outside the administrator role never reaches
    /// the mediator.
    /// </summary>
    [RoutePrefix("api/administration/quota")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdministrationQuotaController : ApiController
    {
        private readonly IMediator _mediator;

        public AdministrationQuotaController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// take defaults to 0, and the handler turns that into a page of 20, as it does any take
        /// above 20 or below 1.
        /// </summary>
        [HttpGet]
        [Route("indexing")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed quota", typeof(IndexingPoolSummary[]))]
        public async Task<IHttpActionResult> GetIndexingQuota(
            CancellationToken cancellationToken, [FromUri] bool expired = false,
            [FromUri] DateTimeOffset? since = default(DateTimeOffset?),
            [FromUri] int skip = 0, [FromUri] int take = 0)
        {
            // since is applied before paging, so skip and take count only the pools that match.
            var model = await _mediator.Send(new GetIndexingQuotaSummaryRequest
                {
                    Expired = expired, Since = since, Skip = skip, Take = take
                },
                cancellationToken);
            return Ok(model);
        }

        [HttpGet]
        [Route("forms")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed quota", typeof(FormsPoolSummary[]))]
        public async Task<IHttpActionResult> GetFormsQuota(
            CancellationToken cancellationToken, [FromUri] bool expired = false,
            [FromUri] DateTimeOffset? since = default(DateTimeOffset?),
            [FromUri] int skip = 0, [FromUri] int take = 0)
        {
            var model = await _mediator.Send(new GetFormsQuotaSummaryRequest
                {
                    Expired = expired, Since = since, Skip = skip, Take = take
                },
                cancellationToken);
            return Ok(model);
        }
    }
}
