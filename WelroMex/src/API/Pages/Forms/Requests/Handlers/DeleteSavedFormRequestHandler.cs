/*
 * Deletes a saved, unfinished form for the user who owns it. The form is loaded, its status and
 * ownership are checked, and then the form record and its stored data are removed in that order.
 */
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using MediatR;
using Microsoft.AspNet.Identity;
using PriraTor.WebApps.Forms.Commands;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Queries;

namespace WelroMex.API.Pages.Forms.Requests.Handlers
{
    public class DeleteSavedFormRequestHandler : AsyncRequestHandler<DeleteSavedFormRequest>
    {
        private readonly IMediator _mediator;
        private readonly IFormStorageRepository _formStorage;
        private readonly IPrincipal _user;

        public DeleteSavedFormRequestHandler(IMediator mediator, IFormStorageRepository formStorage, IPrincipal user)
        {
            _mediator = mediator;
            _formStorage = formStorage;
            _user = user;
        }

        /// <summary>
        /// Only a form of the current user that is not yet submitted is theirs to remove; any other id is
        /// not found.
        /// </summary>
        protected override async Task Handle(DeleteSavedFormRequest request, CancellationToken cancellationToken)
        {
            var form = (await _mediator.Send(new FormQuery(request.FormId), cancellationToken)).Form;
            // Anonymous callers get null here, which the check below treats as not found.
            var user = _user.Identity.IsAuthenticated ? _user.Identity.GetUserId() : null;
            // Ownership holds when either the form's User or its contact's UserId equals the
            // caller's id; a form without a contact can match only through User.
            if (form == null || form.Status != FormStatus.IncompleteForm || user == null || (form.User != user && form.Contact?.UserId != user))
                throw new HttpResponseException(HttpStatusCode.NotFound);

            await _mediator.Send(new DeleteFormCommand(form.Id), cancellationToken);
            await _formStorage.DeleteForm(form.Id, cancellationToken);
        }
    }
}
