using System.Security.Principal;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests
{
    public class SubmittedRequest : IRequest<SubmittedResponse>
    {
        public string FormId { get; }

        public string SubmissionId { get; }

        public IPrincipal User { get; }

        public SubmittedRequest(string formId, string submissionId, IPrincipal user)
        {
            FormId = formId;
            SubmissionId = submissionId;
            User = user;
        }
    }
}
