/*
 * Exposes the administrator endpoints for payments over HTTP. Each action wraps its route, query
 * or body values in a request object, sends it through the injected mediator, and returns the
 * handler's result as the response. The mediator is the only field, and no action keeps state of
 * its own, so every lookup and write happens in the handler the mediator resolves for that request
 * type. Routes fall into three groups: configured instances, provider types with their templates
 * and capabilities, and recorded transactions.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.Payments.Models;
using WelroMex.API.Administration.Payments.Requests;
using MediatR;
using Serilog;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.Payments
{
    /// <summary>
    /// Every route below sits under this prefix. The class-level Authorize means only callers in
    /// the administrator role named here reach any action.
    /// </summary>
    [RoutePrefix("api/administration/payment")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdministrationPaymentsController : ApiController
    {
        private readonly IMediator _mediator;

        public AdministrationPaymentsController(IMediator mediator)
        {
            _mediator = mediator;
        }


        [HttpGet]
        [Route("instances")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed payment providers", typeof(InstanceSummaryModel[]))]
        public async Task<IHttpActionResult> GetInstances(CancellationToken cancellationToken)
        {
            // Sends a request that has no parameters, and returns the array of instance summaries
            // that its handler produces.
            var result = await _mediator.Send(new GetInstancesRequest(), cancellationToken);
            return Ok(result);
        }
        
        /// <summary>
        /// The handler answers 400 for an unknown provider id and stores nothing. Otherwise it
        /// returns a summary of the stored instance, which is always created enabled.
        /// </summary>
        [HttpPost]
        [Route("instances")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully created payment provider", typeof(InstanceConfigurationModel))]
        public async Task<IHttpActionResult> CreateInstance(CreateInstanceModel instance, CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new CreateInstanceRequest(instance), cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// The route value is passed on as an unparsed string. The validator for GetInstanceRequest
        /// applies the project's Guid rule to it.
        /// </summary>
        [HttpGet]
        [Route("instances/{instanceId}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved payment provider instance", typeof(InstanceConfigurationModel))]
        public async Task<IHttpActionResult> GetProviderConfiguration(
            string instanceId, CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new GetInstanceRequest(instanceId), cancellationToken);

            return Ok(result);
        }

        /// <summary>
        /// UpdateInstanceRequest declares Unit as its response, so the value returned here carries
        /// no instance data.
        /// </summary>
        [HttpPut]
        [Route("instances/{instanceId}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully created payment provider instance", typeof(InstanceConfigurationModel))]
        public async Task<IHttpActionResult> UpdateProvider(string instanceId, UpdateInstanceModel provider, CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new UpdateInstanceRequest(instanceId, provider), cancellationToken);

            return Ok(result);
        }

        /// <summary>
        /// The instance id travels in RemoveInstanceRequest's ProviderId property, which is the
        /// value its validator checks with the Guid rule.
        /// </summary>
        [HttpDelete]
        [Route("instances/{instanceId}")]
        [SwaggerResponse(HttpStatusCode.NoContent, "Successfully removed payment provider", typeof(void))]
        public async Task<IHttpActionResult> RemoveProvider(string instanceId, CancellationToken cancellationToken)
        {
            await _mediator.Send(new RemoveInstanceRequest(instanceId), cancellationToken);

            // Answers 204 with an empty body once the handler has completed.
            return StatusCode(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Enabling and disabling share one sub-resource. PUT on instances/{id}/enabled sends
        /// EnableInstanceRequest, and DELETE on the same route sends DisableInstanceRequest; both
        /// answer 200 with no body.
        /// </summary>
        [HttpPut]
        [Route("instances/{instanceId}/enabled")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully enabled provider", null)]
        public async Task<IHttpActionResult> EnableProvider(string instanceId, CancellationToken cancellationToken)
        {
            await _mediator.Send(new EnableInstanceRequest(instanceId), cancellationToken);

            return Ok();
        }

        [HttpDelete]
        [Route("instances/{instanceId}/enabled")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully disabled provider instance", null)]
        public async Task<IHttpActionResult> DisableProvider(string instanceId, CancellationToken cancellationToken)
        {
            await _mediator.Send(new DisableInstanceRequest(instanceId), cancellationToken);

            return Ok();
        }

        /// <summary>
        /// Lists provider types, which are the kinds an instance refers to through its ProviderId,
        /// rather than the configured instances.
        /// </summary>
        [HttpGet]
        [Route("providers")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved available provider types",
            typeof(ProviderSummaryModel[]))]
        public async Task<IHttpActionResult> GetProviderTypes(CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new GetProvidersRequest(), cancellationToken);

            return Ok(result);
        }

        /// <summary>
        /// providerId is the same kind of id that a created instance stores in its ProviderId.
        /// </summary>
        [HttpGet]
        [Route("providers/{providerId}/template")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved configuration for provider",
            typeof(ProviderTemplateModel))]
        public async Task<IHttpActionResult> GetProviderTypeConfiguration(string providerId,
            CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new GetProviderTemplateRequest(providerId), cancellationToken);

            return Ok(result);
        }

        /// <summary>
        /// Both route values are passed as raw strings. The response is the template for one
        /// capability of one provider type.
        /// </summary>
        [HttpGet]
        [Route("providers/{providerId}/capabilities/{capabilityId}/template")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully got capability template", typeof(ProviderCapabilityTemplateResponse))]
        public async Task<IHttpActionResult> GetProviderTypeCapabilityConfiguration(string providerId, string capabilityId, CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new GetProviderCapabilityTemplateRequest(providerId, capabilityId), cancellationToken);

            return Ok(result);
        }

        [HttpGet]
        [Route("providers/{providerId}/capabilities")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully got capabilities", typeof(ProviderCapabilitiesResponse))]
        public async Task<IHttpActionResult> GetProviderTypeCapabilities(string providerId, CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new GetProviderCapabilitiesRequest(providerId), cancellationToken);

            return Ok(result);
        }

        /// <summary>
        /// Every query-string value is optional. A missing skip, take, orderBy or filter stays
        /// null, ascending defaults to false, and filter is bound as a nullable Guid. For example,
        /// ?skip=100&amp;take=50&amp;orderBy=date gives Skip 100, Take 50 and Ascending false.
        /// </summary>
        [HttpGet]
        [Route("transactions")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed transactions", typeof(GetTransactionsResponse))]
        public async Task<IHttpActionResult> GetTransactions([FromUri] int? skip = null, [FromUri] int? take = null, [FromUri] bool ascending = false, [FromUri] string orderBy = null, [FromUri] Guid? filter = null)
        {
            // A non-null Take below 50 fails the request validator's rule with warning severity.
            var result = await _mediator.Send(new GetTransactionsRequest()
            {
                Skip = skip,
                Take = take,
                Ascending = ascending,
                OrderBy = orderBy,
                Filter = filter
            });

            return Ok(result);
        }
        
        /// <summary>
        /// transactionId is bound as a Guid, unlike the string instance and provider ids used by
        /// the other routes.
        /// </summary>
        [HttpGet]
        [Route("transactions/{transactionId}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved transaction details", typeof(TransactionDetail))]
        public async Task<IHttpActionResult> GetTransaction(Guid transactionId, CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new GetTransactionRequest(transactionId), cancellationToken);
            
            return Ok(result);
        }
    }
}
