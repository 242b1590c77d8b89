/*
 * Exposes the HTTP endpoints of the form management page under api/page/forms/{pageId}/management
 * and hands every action to MediatR. Each action wraps its route values, body or query into a
 * request object and sends it through the injected mediator with the request's cancellation token.
 * It then returns 200, carrying the handler's result or nothing for commands without one. The
 * controller keeps no state besides the mediator, so checks such as authorization and duplicate
 * detection happen past the mediator, as in the create handlers. An HttpResponseException thrown
 * there, such as 409 or 400, passes through, and Web API turns it into that status code.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Pages.Forms.Management.Models;
using WelroMex.API.Pages.Forms.Management.Requests;
using WelroMex.API.Pages.Forms.Requests;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Pages.Forms.Management
{
    /// <summary>
    /// The prefix joins each action's Route, so GetSummary for page "abc" answers GET
    /// api/page/forms/abc/management/summary.
    /// </summary>
    [RoutePrefix("api/page/forms")]
    public class FormsManagementController : ApiController
    {
        /// <summary>
        /// Sole dependency and the path for every action, so each request type sent here needs a
        /// registered handler or MediatR's Send throws.
        /// </summary>
        private readonly IMediator _mediator;

        public FormsManagementController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        ///     Get summary analytics for the form management page 
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("{pageId}/management/summary")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully got form management summary", typeof(GetSummaryResponse))]
        public async Task<IHttpActionResult> GetSummary(string pageId, CancellationToken cancellationToken)
        {
            // The current principal from ApiController.User travels with the request, so the
            // summary handler can tell who is asking.
            var response = await _mediator.Send(new GetSummaryRequest(pageId, User), cancellationToken);
            return Ok(response);
        }


        /// <summary>
        ///     Create a session based on provided metadata
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="payload"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="HttpResponseException"></exception>
        [HttpPost]
        [Route("{pageId}/management/sessions")]
        [Route("{pageId}/management/forms")]
        [SwaggerResponse(HttpStatusCode.OK, "Created session with provided metadata", typeof(CreateFormResponse))]
        public async Task<IHttpActionResult> CreateSession(string pageId, [FromBody] CreateSessionPayload payload, CancellationToken cancellationToken)
        {
            // Both the sessions and forms routes reach this action; a POST to .../management/forms
            // creates a form, while a GET to the same path lists forms, the two told apart by HTTP
            // verb. The principal is passed along because the create handler authorizes it against
            // the page.
            var response = await _mediator.Send(new CreateFormRequest(pageId, payload, User), cancellationToken);

            return Ok(response);
        }


        /// <summary>
        /// Lists the forms of a page; FormQueryParameters is bound from the query string through
        /// FromUri, so filters arrive as URL parameters rather than in a body.
        /// </summary>
        [HttpGet]
        [Route("{pageId}/management/forms")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed forms", typeof(GetFormsResponse))]
        public async Task<IHttpActionResult> GetForms(string pageId, [FromUri] FormQueryParameters query, CancellationToken cancellationToken)
        {
            var response = await _mediator.Send(new GetFormsRequest(pageId, query), cancellationToken);

            return Ok(response);
        }


        /// <summary>
        ///     Get a single form for the given page
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="formId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("{pageId}/management/forms/{formId}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully got form details", typeof(GetFormResponse))]
        public async Task<IHttpActionResult> GetForm(string pageId, Guid formId, CancellationToken cancellationToken)
        {
            // formId is bound from the route segment as a Guid and wrapped into GetFormRequest;
            // the handler's result is returned as the 200 body.
            var response = await _mediator.Send(new GetFormRequest(formId), cancellationToken);
            
            return Ok(response);
        }


        /// <summary>
        ///     Assign a form to a campaign
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="formId"></param>
        /// <param name="campaignId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("{pageId}/management/forms/{formId}/campaign/{campaignId}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully assigned form to campaign")]
        public async Task<IHttpActionResult> AssignFormToCampaign(string pageId, Guid formId, Guid campaignId,
            CancellationToken cancellationToken)
        {
            await _mediator.Send(new AssignFormToCampaignRequest(pageId, formId, campaignId), cancellationToken);

            // Reached only when the awaited command did not throw, so an empty 200 means the
            // handler finished.
            return Ok();
        }


        /// <summary>
        /// DELETE on the campaign sub-resource of a form; it follows the same flow as assignment
        /// and returns an empty 200 on success.
        /// </summary>
        [HttpDelete]
        [Route("{pageId}/management/forms/{formId}/campaign")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully removed form from campaign")]
        public async Task<IHttpActionResult> UnassignFormFromCampaign(string pageId, Guid formId,
            CancellationToken cancellationToken)
        {
            await _mediator.Send(new UnassignFormFromCampaignRequest(pageId, formId), cancellationToken);

            return Ok();
        }

        
        /// <summary>
        ///     Update form contact
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="formId"></param>
        /// <param name="contact"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("{pageId}/management/forms/{formId}/contact")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully updated form contact")]
        public async Task<IHttpActionResult> UpdateFormContact(string pageId, Guid formId, [FromBody] Contact contact,
            CancellationToken cancellationToken)
        {
            // The Contact body goes through UpdateFormContactRequestValidator, which hands it to
            // ContactValidator when that validator is run for the request.
            await _mediator.Send(new UpdateFormContactRequest(formId, contact), cancellationToken);

            return Ok();
        }


        /// <summary>
        ///     Get all campaigns for the given page
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("{pageId}/management/campaigns")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed campaigns", typeof(GetCampaignsSummaryResponse))]
        public async Task<IHttpActionResult> GetCampaigns(string pageId, CancellationToken cancellationToken,
            [FromUri] string name = null)
        {
            // Name comes from an optional query string parameter, such as ?name=Spring, and stays
            // null when absent. It is set through the object initializer because the request's
            // constructor takes only the page id.
            var response = await _mediator.Send(new GetCampaignsRequest(pageId) {Name = name}, cancellationToken);

            return Ok(response);
        }


        /// <summary>
        ///     Create a new campaign
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="payload"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("{pageId}/management/campaigns")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully created campaign", typeof(void))]
        public async Task<IHttpActionResult> CreateCampaign(string pageId, [FromBody] CreateCampaignRequestPayload payload,
            CancellationToken cancellationToken)
        {
            // Returns the handler's CreateCampaignResponse holding the new campaign's Guid; a name
            // already used on the page comes back as 409 from the handler.
            var response = await _mediator.Send(new CreateCampaignRequest(pageId, payload), cancellationToken);

            return Ok(response);
        }


        /// <summary>
        ///     Update an existing campaigns name and description
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="campaignId"></param>
        /// <param name="payload"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("{pageId}/management/campaigns/{campaignId}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully updated campaign", typeof(void))]
        public async Task<IHttpActionResult> UpdateCampaign(string pageId, Guid campaignId, [FromBody] UpdateCampaignRequestPayload payload, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The defaulted token lets the method be called directly without one, while Web API
            // still binds the request's token when serving HTTP.
            await _mediator.Send(new UpdateCampaignRequest(pageId, campaignId, payload), cancellationToken);
            
            return Ok();
        }

        /// <summary>
        ///     Close a campaign
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="campaignId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("{pageId}/management/campaigns/{campaignId}/close")] 
        [SwaggerResponse(HttpStatusCode.OK, "Successfully closed campaign", typeof(void))]
        public async Task<IHttpActionResult> CloseCampaign(string pageId, Guid campaignId, CancellationToken cancellationToken)
        {
            // Close and open are PUTs on action sub-paths of a campaign, so repeating a call sends
            // the same command again.
            var request = new CloseCampaignRequest(campaignId);
            await _mediator.Send(request, cancellationToken);
                
            return Ok();
        }


        /// <summary>
        ///     Open a closed campaign
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="campaignId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("{pageId}/management/campaigns/{campaignId}/open")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully opened campaign", typeof(void))]
        public async Task<IHttpActionResult> OpenCampaign(string pageId, Guid campaignId, CancellationToken cancellationToken)
        {
            // Mirrors CloseCampaign but sends OpenCampaignRequest, again returning an empty 200
            // once the command completes.
            var request = new OpenCampaignRequest(campaignId);
            await _mediator.Send(request, cancellationToken);
                
            return Ok();
        }
    }
}
