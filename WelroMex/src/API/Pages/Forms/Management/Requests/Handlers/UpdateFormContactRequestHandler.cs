/*
 * Replaces a form's contact email after checking that the current principal may create forms on
 * the page the form belongs to. Handle first queries the form through the mediator to learn its
 * page id, authorizes against that page, and only then sends the contact assignment command.
 */
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Forms.Commands;
using PriraTor.WebApps.Forms.Queries;
using MediatR;
using System;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace WelroMex.API.Pages.Forms.Management.Requests.Handlers
{
    public class UpdateFormContactRequestHandler : IRequestHandler<UpdateFormContactRequest, Unit>
    {
        private readonly IMediator _mediator;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;

        public UpdateFormContactRequestHandler(IMediator mediator, IPrincipal user, IPermissionsService authz)
        {
            _mediator = mediator;
            _user = user;
            _authz = authz;
        }

        public async Task<Unit> Handle(UpdateFormContactRequest request, CancellationToken cancellationToken)
        {
            await guard(request.FormId, cancellationToken);

            await _mediator.Send(AssignFormContactCommand.FromExternal(request.FormId, request.Contact.Email), cancellationToken);

            return Unit.Value;
        }

        private async Task guard(Guid formId, CancellationToken cancellationToken)
        {
            // The form is loaded here only for its PageId, which the permission check needs.
            var formQueryResponse = await _mediator.Send(new FormQuery(formId), cancellationToken);
            var form = formQueryResponse.Form;

            if (!_authz.Authorize(_user,
                FormsResource.ForPage(form.PageId),
                FormsOperations.Create))
            {
                // A denial becomes an HTTP 403, and the contact command is never sent.
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }
        }
    }
}
