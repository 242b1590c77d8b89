/*
 * Exposes the administration HTTP endpoints for PriraTor server instances and pools, restricted by
 * the class-level Authorize role. Every action packs its route values, query flags or body into a
 * MediatR request and sends it with the caller's cancellation token, and the handler registered
 * for that request type does the work. Results come back as 200 OK, with a body when the request
 * type declares one. Exceptions thrown by handlers, such as the HttpResponseException with 404
 * from the pool lookups, pass through Send unchanged, so Web API turns them into the response
 * status.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.PriraTorServer.Models;
using WelroMex.API.Administration.PriraTorServer.Requests;
using WelroMex.API.Administration.PriraTorServer.Requests.Handlers;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.PriraTorServer
{
    /// <summary>
    /// Administration Controller for PriraTor Server settings
    /// </summary>
    [RoutePrefix("api/administration/prirator")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdministrationPriraTorController: ApiController
    {
        /// <summary>
        /// The controller's single dependency and only state, so which handler runs for each
        /// request type is decided by the mediator's registrations.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Constructor
        /// </summary>
        public AdministrationPriraTorController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// Get list of instances of PriraTor Server
        /// </summary>
        [Route("instances")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, "Gets instances of PriraTor", typeof(Instance[]))]
        public async Task<IHttpActionResult> GetInstances(CancellationToken ct)
        {
            // GetInstancesRequest carries no data; the Instance array the handler returns is
            // serialized into the body.
            var instances = await _mediator.Send(new GetInstancesRequest(), ct);
            return Ok(instances);
        }
        
        /// <summary>
        /// Get a single instance of PriraTor
        /// </summary>
        [Route("instances/{id}")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, "Gets an instance of PriraTor", typeof(Instance))]
        public async Task<IHttpActionResult> GetInstance(System.Guid id,  CancellationToken ct)
        {
            // The Guid from the route goes into GetInstanceRequest, and nothing about the id is
            // checked here before sending.
            var instance = await _mediator.Send(new GetInstanceRequest(id), ct);
            return Ok(instance);
        }

        /// <summary>
        /// Removes an instance of PriraTor
        /// </summary>
        [Route("instances/{id}")]
        [HttpDelete]
        [SwaggerResponse(HttpStatusCode.OK, "Removed an instance of PriraTor")]
        public async Task<IHttpActionResult> DeleteInstance(System.Guid id, CancellationToken ct)
        {
            // The handler yields Unit, which is discarded; the response is an empty 200 once
            // RemoveInstance on the integration service has completed.
            await _mediator.Send(new DeleteInstanceRequest(id), ct);
            return Ok();
        }

        /// <summary>
        /// Updates an instance
        /// </summary>
        [Route("instances/{id}")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully updated", typeof(Instance))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Existing instance could not be found", typeof(void))]
        public async Task<IHttpActionResult> UpdateInstance(System.Guid id, [FromBody] UpdateInstancePayload instance, CancellationToken ct)
        {
            // Route id and body are kept as separate fields of the request; a validator declared
            // for UpdateInstanceRequest requires the body to be non-null.
            var response = await _mediator.Send(new UpdateInstanceRequest(id, instance), ct);
            return Ok(response);
        }
        
        /// <summary>
        /// Create a new instance
        /// </summary>
        [Route("instances/create")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully created", typeof(Instance))]
        public async Task<IHttpActionResult> CreateInstance([FromBody] UpdateInstancePayload instance, CancellationToken ct)
        {
            // The literal segment create keeps this POST apart from the instances/{id} routes,
            // which take GET, PUT and DELETE. The handler maps the payload, creates the instance,
            // then reads it back by the new id, so the body is what the service returns.
            var response = await _mediator.Send(new CreateInstanceRequest(instance), ct);
            return Ok(response);
        }

        /// <summary>
        /// Gets PriraTor routes from a given instance of PriraTor
        /// </summary>
        [Route("instances/{instanceId}/routes")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully queried routes", typeof(Route[]))]
        public async Task<IHttpActionResult> GetRoutes(System.Guid instanceId, CancellationToken ct)
        {
            // Routes are queried for one instance, identified by the instanceId route value.
            var response = await _mediator.Send(new GetRoutesRequest(instanceId), ct);
            return Ok(response);
        }

        /// <summary>
        /// Tests the connection of a given instance
        /// </summary>
        [Route("test")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully connected to provided instance", typeof(PriraTorServerTestResult))]
        public async Task<IHttpActionResult> TestConnection(PriraTorServerTestRequest request, CancellationToken ct)
        {
            // The test payload has no FromBody attribute, but Web API binds complex parameters
            // from the body by default; it is then wrapped in TestConnectionRequest.
            var response = await _mediator.Send(new TestConnectionRequest(request), ct);
            return Ok(response);
        }

        /// <summary>
        /// Gets the routes assigned to a pool
        /// </summary>
        [Route("pools/{poolId}/routes")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, "Get routes for members in the pool", typeof(GetPoolRoutesResponse))]
        public async Task<IHttpActionResult> GetRoutesForPool(System.Guid poolId, CancellationToken cancellationToken, [FromUri] bool useCached = true, [FromUri] bool universalRoutes = false)
        {
            // The constructor takes only the pool id, so the query flags are set afterwards.
            // Example: pools/{poolId}/routes?universalRoutes=true gives Cached true, from the
            // default, and Universal true.
            var request = new GetPoolRoutesRequest(poolId)
            {
                Cached = useCached,
                Universal = universalRoutes
            };
            var response = await _mediator.Send(request, cancellationToken);
            return Ok(response);
        }

        /// <summary>
        /// Gets list of PriraTor Server pools
        /// </summary>
        [Route("pools")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed PriraTor Server pools", typeof(GetPoolsResponse))]
        public async Task<IHttpActionResult> GetPools(CancellationToken cancellationToken)
        {
            // GetPoolsRequest carries no data; the whole GetPoolsResponse comes from the handler.
            var response = await _mediator.Send(new GetPoolsRequest(), cancellationToken);
            return Ok(response);
        }

        /// <summary>
        /// Creates a new PriraTorServer pool
        /// </summary>
        [Route("pools")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully created PriraTor Server Pool", typeof(Pool))]
        public async Task<IHttpActionResult> CreatePool([FromBody] UpdatePoolPayload payload, CancellationToken cancellationToken)
        {
            // The payload is passed through untouched; creation and the returned Pool come from
            // the handler.
            var response = await _mediator.Send(new CreatePoolRequest(payload), cancellationToken);
            return Ok(response);
        }

        /// <summary>
        /// Retrieves the pool information
        /// </summary>
        [Route("pools/{id}", Name = "GetPool")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved pool", typeof(Pool))]
        public async Task<IHttpActionResult> GetPool(System.Guid id, CancellationToken cancellationToken)
        {
            // The handler searches SettingsManager's cached pool list and throws 404 when no pool
            // has this id; otherwise the stored pool is mapped to Pool, with Disabled the inverse
            // of the stored Enabled flag.
            var response = await _mediator.Send(new GetPoolRequest(id), cancellationToken);
            return Ok(response);
        }

        /// <summary>
        /// Updates an existing pool
        /// </summary>
        [Route("pools/{id}")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully updated pool", typeof(Pool))]
        public async Task<IHttpActionResult> UpdatePool(System.Guid id, [FromBody] UpdatePoolPayload payload, CancellationToken cancellationToken)
        {
            // Id from the route and payload from the body travel together in UpdatePoolRequest.
            var response = await _mediator.Send(new UpdatePoolRequest(id, payload), cancellationToken);
            return Ok(response);
        }

        /// <summary>
        /// Removes an existing pool
        /// </summary>
        [Route("pools/{id}")]
        [HttpDelete]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully removed pool")]
        public async Task<IHttpActionResult> DeletePool(System.Guid id, CancellationToken cancellationToken)
        {
            // A missing pool ends in 404 from the handler; otherwise it is removed from the cached
            // list and settings are saved before this empty 200.
            await _mediator.Send(new DeletePoolRequest(id), cancellationToken);
            return Ok();
        }

        /// <summary>
        /// Enables a pool
        /// </summary>
        [Route("pools/{id}/enabled")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully enabled pool")]
        public async Task<IHttpActionResult> EnablePool(System.Guid id, CancellationToken cancellationToken)
        {
            // PUT and DELETE on the same enabled route switch a pool on and off; the verb alone
            // chooses the direction.
            await _mediator.Send(new EnablePoolRequest(id), cancellationToken);
            return Ok();
        }

        /// <summary>
        /// Disables a pool
        /// </summary>
        [Route("pools/{id}/enabled")]
        [HttpDelete]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully disabled pool")]
        public async Task<IHttpActionResult> DisablePool(System.Guid id, CancellationToken cancellationToken)
        {
            // Disabling an already disabled pool returns without saving, so repeating this call is
            // harmless; an unknown id gives 404.
            await _mediator.Send(new DisablePoolRequest(id), cancellationToken);
            return Ok();
        }
    }
}
