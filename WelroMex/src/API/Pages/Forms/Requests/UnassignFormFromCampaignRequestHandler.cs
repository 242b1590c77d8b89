using System;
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

namespace WelroMex.API.Pages.Forms.Requests
{
    /// <summary>
    /// Handles unassignment of a form from a campagin requests
    /// </summary>
    public class UnassignFormFromCampaignRequestHandler : IRequestHandler<UnassignFormFromCampaignRequest, Unit>
    {
        private readonly IMediator _mediator;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;

        /// <summary>
        /// Creates a new Unassign form from campaign request handler
        /// </summary>
        /// <param name="mediator">The request mediatr</param>
        /// <param name="authz">Permissions service</param>
        /// <param name="user">Current user</param>
        public UnassignFormFromCampaignRequestHandler(IMediator mediator, IPermissionsService authz, IPrincipal user)
        {
            _mediator = mediator;
            _authz = authz;
            _user = user;
        }
        
        /// <summary>
        /// Handle this request
        /// </summary>
        /// <param name="request">The request being handled</param>
        /// <param name="cancellationToken">Token for handling cancelling the request</param>
        /// <returns>An awaitable task of the Unit type, since this handler just does work.</returns>
        public async Task<Unit> Handle(UnassignFormFromCampaignRequest request, CancellationToken cancellationToken)
        {
            // The guard runs first, so a missing form gives 404 and a denied user 403 before
            // anything is unassigned.
            await guard(request, cancellationToken);
            
            await _mediator.Send(new UnassignFormFromCampaignCommand(request.FormId), cancellationToken);
            
            return Unit.Value;
        }
        
        private async Task guard(UnassignFormFromCampaignRequest request, CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new FormQuery(request.FormId), cancellationToken);
            // A null query result is also treated as not found, not just a null form.
            if (result?.Form == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            // The page comes from the stored form, never from the request's PageId, so a
            // mismatched page id in the request does not change the check.
            if (!_authz.Authorize(_user, FormsResource.ForPage(result.Form.PageId) ,"http://webapps.prirator.com/authorization/operations/forms/page#create"))
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }
        }
    }
}
