/*
 * Asks for a form's saved details on behalf of a user, and SavedValidator rejects the request when
 * FormId, SavedId or User is null.
 */
using System.Security.Principal;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests
{
    public class GetSavedDetailsRequest : IRequest<SavedModel>
    {
        public string FormId { get; }

        public string SavedId { get; }

        public IPrincipal User { get; }

        public GetSavedDetailsRequest(string formId, string savedId, IPrincipal user)
        {
            FormId = formId;
            SavedId = savedId;
            User = user;
        }
    }
}
