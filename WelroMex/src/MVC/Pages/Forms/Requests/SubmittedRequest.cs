/*
 * Identifies a submission by its page id and submission id, along with the requesting user, for a
 * handler returning a SubmittedResponse.
 */
using System.Security.Principal;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests
{
    public class SubmittedRequest : IRequest<SubmittedResponse>
    {
        public string PageId { get; }

        public string SubmissionId { get; }

        public IPrincipal User { get; }

        public SubmittedRequest(string pageId, string submissionId, IPrincipal user)
        {
            PageId = pageId;
            SubmissionId = submissionId;
            User = user;
        }
    }
}
