/*
 * Immutable MediatR request that names the page, the template to delete and the acting principal;
 * its handler returns no value.
 */
using System.Security.Principal;
using MediatR;

namespace WelroMex.API.Pages.Forms.Requests
{
    public class DeleteTemplateRequest : IRequest
    {
        public string PageId { get; }
        public string TemplateId { get; }
        public IPrincipal User { get; }

        public DeleteTemplateRequest(string pageId, string templateId, IPrincipal user)
        {
            PageId = pageId;
            TemplateId = templateId;
            User = user;
        }
    }
}
