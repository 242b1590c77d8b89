/*
 * Creates a campaign for a page after two checks. It first authorizes the injected user for the
 * forms create operation on the page. It then loads the page's campaigns and rejects a name
 * already in use with 409 Conflict. Only after both pass does it send the create command and wrap
 * the returned Guid in the response.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Forms.Commands;
using PriraTor.WebApps.Forms.Queries;
using WelroMex.API.Pages.Forms.Management.Requests;
using MediatR;
using Serilog;

namespace WelroMex.API.Pages.Forms.Management.Requests.Handlers
{
    public class CreateCampaignRequestHandler : ApiRequestHandler<CreateCampaignRequest, CreateCampaignResponse>
    {
        private readonly IMediator _mediator;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;
        private readonly ILogger _logger = Log.ForContext<CreateCampaignRequestHandler>();

        public CreateCampaignRequestHandler(IMediator mediator, IPermissionsService authz, IPrincipal user)
        {
            _mediator = mediator;
            _authz = authz;
            _user = user;
        }

        public override async Task<CreateCampaignResponse> Handle(CreateCampaignRequest request, CancellationToken cancellationToken)
        {
            guard(request);

            // The names are compared with string ==, which is ordinal and case-sensitive: with an
            // existing "Spring", a new "spring" passes, while "Spring" gets 409.
            if ((await _mediator.Send(new CampaignsForPageQuery(request.PageId), cancellationToken)).Campaigns.Any(c => c.Name == request.Payload.Name))
            {
                throw new HttpResponseException(HttpStatusCode.Conflict);    
            }

            // Expiry is optional and passed through as given; the command's result is the new
            // campaign id.
            var id = await _mediator.Send(new CreateCampaignCommand(request.PageId, request.Payload.Name)
                {
                    Expiry = request.Payload?.Expiry
                }, cancellationToken);

            return new CreateCampaignResponse
            {
                Id = id
            };
        }

        private void guard(CreateCampaignRequest request)
        {
            // The check is scoped by FormsResource.ForPage, so it runs against this request's page
            // id for the create operation.
            if (!_authz.Authorize(_user, FormsResource.ForPage(request.PageId), "http://webapps.prirator.com/authorization/operations/forms/page#create"))
            {
                Forbidden();
            }

            _logger.Debug(
                "Permissions for user {user} satisfied for create campaign",
                _user.Identity.Name
            );
        }
    }
}
