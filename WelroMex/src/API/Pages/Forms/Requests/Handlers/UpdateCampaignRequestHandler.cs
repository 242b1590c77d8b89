/*
 * Applies a partial update to a campaign. It loads the campaign by id and fails with 404 if none
 * is found or 403 if the user may not create on the campaign's page. It then sends separate name
 * and expiry commands, each only when the payload differs from the stored value. The name step is
 * awaited before the expiry step, so a failing expiry command leaves an already applied name
 * change in place. When the payload matches the campaign, no command is sent.
 */
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using WelroMex.API.Pages.Forms.Management.Models;
using MediatR;
using System;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Forms.Commands;
using _CampaignQueries = PriraTor.WebApps.Forms.Queries;

namespace WelroMex.API.Pages.Forms.Requests.Handlers
{
    public class UpdateCampaignRequestHandler : IRequestHandler<UpdateCampaignRequest, Unit>
    {
        private readonly IMediator _mediator;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;

        public UpdateCampaignRequestHandler(
            IMediator mediator,
            IPermissionsService authz,
            IPrincipal user)
        {
            _mediator = mediator;
            _authz = authz;
            _user = user;
        }

        public async Task<Unit> Handle(
            UpdateCampaignRequest request,
            CancellationToken cancellationToken)
        {
            var campaign = await guard(request.CampaignId, cancellationToken);
            var payload = request.Payload;

            await updateName(
                cancellationToken,
                payload,
                campaign);

            await updateExpiry(cancellationToken, payload, campaign);

            return Unit.Value;
        }

        private async Task updateExpiry(CancellationToken cancellationToken, UpdateCampaignRequestPayload payload, _CampaignQueries.ICampaignSummary campaign)
        {
            // Expiry cases: both unset does nothing, stored but absent from the payload clears it,
            // otherwise a differing value is sent. Example: stored expiry unset and payload expiry
            // set means the values differ, so ChangeCampaignExpiryCommand carries the payload
            // value.
            if (!campaign.Expiry.HasValue && !payload.Expiry.HasValue)
            {
                return;
            }
            if (campaign.Expiry.HasValue && !payload.Expiry.HasValue)
            {
                await _mediator.Send(new DontExpireCampaignCommand(campaign.Id), cancellationToken);
            }
            else if (campaign.Expiry != payload.Expiry)
            {
                await _mediator.Send(new ChangeCampaignExpiryCommand(campaign.Id, payload.Expiry.Value), cancellationToken);
            }
        }

        private async Task updateName(CancellationToken cancellationToken, UpdateCampaignRequestPayload payload, _CampaignQueries.ICampaignSummary campaign)
        {
            // A null or whitespace name means leave unchanged, so the name cannot be cleared
            // through this request. The comparison is ordinal and case-sensitive, so a change in
            // letter case alone is still sent.
            if (!string.IsNullOrWhiteSpace(payload.Name) && !campaign.Name.Equals(payload.Name))
            {
                await _mediator.Send(new ChangeCampaignNameCommand(campaign.Id, payload.Name), cancellationToken);
            }
        }

        private async Task<_CampaignQueries.ICampaignSummary> guard(Guid guard, CancellationToken cancellationToken)
        {
            // If the query yields several campaigns only the first is used, and an empty result
            // becomes null and then a 404.
            var campaign = (await _mediator.Send(new _CampaignQueries.CampaignsByIdQuery(guard), cancellationToken)).FirstOrDefault();

            if (campaign == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // Permission is checked against the page taken from the loaded campaign, so the
            // request does not need to carry a page id.
            if (!_authz.Authorize(_user, FormsResource.ForPage(campaign.PageId), Operations.ForPage.Create))
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            return campaign;
        }
    }
}
