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
    /// Request handler for handling closing a capaign
    /// </summary>
    public class CloseCampaignRequestHandler : IRequestHandler<CloseCampaignRequest, Unit>
    {
        private readonly IMediator _mediator;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;

        /// <summary>
        /// Creates a new CloseCampaignRequestHandler
        /// </summary>
        /// <param name="mediator">The mediatr instance</param>
        /// <param name="authz">Permissions service instance</param>
        /// <param name="user">Current user</param>
        public CloseCampaignRequestHandler(IMediator mediator, IPermissionsService authz, IPrincipal user)
        {
            _mediator = mediator;
            _authz = authz;
            _user = user;
        }
        
        /// <summary>
        /// Handles the close campaign request
        /// </summary>
        /// <param name="request">The request</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Unit value indicating that the request has been handled, and nothing is to be returned</returns>
        public async Task<Unit> Handle(CloseCampaignRequest request, CancellationToken cancellationToken)
        {
            // The guard runs first, so a missing campaign gives 404 and a denied user 403 before
            // the close command is sent.
            await guard(request.CampaignId);
            await _mediator.Send(new CloseCampaignCommand(request.CampaignId), cancellationToken);
            return Unit.Value;
        }
        
        private async Task guard(Guid campaignId)
        {
            // Rights come from the page recorded on the stored campaign, and only the first match
            // is looked at. The caller never names the page.
            var results = await _mediator.Send(new CampaignsByIdQuery(campaignId));
            var campaign = results.FirstOrDefault();
            if (campaign == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            if (!_authz.Authorize(_user, FormsResource.ForPage(campaign.PageId) ,"http://webapps.prirator.com/authorization/operations/forms/page#create"))
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }
        }
    }
}
