/*
 * Checks, then forwards, a request to link a form to a campaign. Handle first awaits guard. Guard
 * loads the form and the first campaign with the given id through the mediator. It throws an
 * HttpResponseException with 404 when either one is missing, 400 when they sit on different pages,
 * and 403 when the injected principal may not perform the forms create operation on the campaign's
 * page. AssignFormToCampaignCommand is sent only after guard returns, so a failed check never
 * reaches the command.
 */
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Forms.Commands;
using PriraTor.WebApps.Forms.Queries;
using MediatR;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace WelroMex.API.Pages.Forms.Requests
{
    public class AssignFormToCampaignRequest : IRequest
    {
        public string PageId { get; }
        public Guid FormId { get; }
        public Guid CampaignId { get; }

        public AssignFormToCampaignRequest(string pageId, Guid formId, Guid campaignId)
        {
            PageId = pageId;
            FormId = formId;
            CampaignId = campaignId;
        }
    }

    public class AssignFormToCampaignRequestHandler : IRequestHandler<AssignFormToCampaignRequest, Unit>
    {
        private readonly IMediator _mediator;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;

        public AssignFormToCampaignRequestHandler(IMediator mediator, IPermissionsService authz, IPrincipal user)
        {
            _mediator = mediator;
            _authz = authz;
            _user = user;
        }

        /// <summary>
        /// Returns Unit.Value because the request declares no result. Any exception thrown by guard
        /// ends the call before the command is sent.
        /// </summary>
        public async Task<Unit> Handle(AssignFormToCampaignRequest request, CancellationToken cancellationToken)
        {
            await guard(request, cancellationToken);

            await _mediator.Send(new AssignFormToCampaignCommand(request.FormId, request.CampaignId), cancellationToken);

            return Unit.Value;
        }

        async Task guard(AssignFormToCampaignRequest request, CancellationToken cancellationToken)
        {
            var form = await _mediator.Send(new FormQuery(request.FormId), cancellationToken);

            // The query yields a sequence and only its first entry is kept. An empty sequence
            // gives null, which the next check turns into 404.
            var campaign = (await _mediator.Send(new CampaignsByIdQuery(request.CampaignId), cancellationToken)).FirstOrDefault();

            // Both the query response and its Form are tested, so a response with no form also
            // yields 404.
            if (form?.Form == null || campaign == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // This runs after the null test, so both objects exist here. A form and campaign on
            // different pages give 400.
            if (!form.Form.PageId.Equals(campaign.PageId))
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // The permission is checked against the campaign's page, which at this point equals
            // the form's page.
            if (!_authz.Authorize(_user, FormsResource.ForPage(campaign.PageId), "http://webapps.prirator.com/authorization/operations/forms/page#create"))
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }
        }
    }
}
