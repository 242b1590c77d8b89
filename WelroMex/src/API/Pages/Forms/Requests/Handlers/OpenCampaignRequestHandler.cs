/*
 * Opens a campaign after confirming that it exists and that the current user holds the forms
 * create permission on the campaign's page. The lookup, the check and the open command all go
 * through the mediator. The guard finishes before the command is sent, so a refused request
 * changes nothing.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Forms.Commands;
using PriraTor.WebApps.Forms.Queries;
using MediatR;
using System.Web.Http;

namespace WelroMex.API.Pages.Forms.Requests.Handlers
{
    /// <summary>
    /// Campaign request handler which marks a campaign as open
    /// </summary>
    public class OpenCampaignRequestHandler : IRequestHandler<OpenCampaignRequest, Unit>
    {
        private readonly IMediator _mediator;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;

        /// <summary>
        /// Creates a new open campaign request
        /// </summary>
        /// <param name="mediator">Mediator for sending requests</param>
        /// <param name="authz">Permissions service</param>
        /// <param name="user">Current user</param>
        public OpenCampaignRequestHandler(
            IMediator mediator,
            IPermissionsService authz,
            IPrincipal user
        )
        {
            _mediator = mediator;
            _authz = authz;
            _user = user;
        }

        /// <summary>
        /// Handles a open campaign request
        /// </summary>
        /// <param name="request">The request</param>
        /// <param name="cancellationToken">Calcellation Token</param>
        public async Task<Unit> Handle(
            OpenCampaignRequest request,
            CancellationToken cancellationToken
        )
        {
            // A missing campaign or a failed check throws here, so the open command is reached
            // only for an existing campaign on a page the user is permitted on.
            await guard(request.CampaignId);
            
            await _mediator.Send(new OpenCampaignCommand(request.CampaignId), cancellationToken);
            
            return Unit.Value;
        }
        
        private async Task guard(Guid campaignId)
        {
            // The campaign is fetched only to learn its PageId; an id with no match leaves
            // FirstOrDefault null and yields 404.
            var results = await _mediator.Send(new CampaignsByIdQuery(campaignId));
            var campaign = results.FirstOrDefault();
            if (campaign == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            // Answers 403 when permission on the campaign's own page is refused.
            if (!_authz.Authorize(_user, FormsResource.ForPage(campaign.PageId) ,"http://webapps.prirator.com/authorization/operations/forms/page#create"))
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }
        }
    }
}
