/*
 * Requests a GenerateModel for a page and user, both fixed at construction, while the remaining
 * values are settable afterwards and may stay unset.
 */
using System;
using System.Security.Principal;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests
{
    public class GenerateFormRequest : IRequest<GenerateModel>
    {
        public string PageId { get; }

        public IPrincipal User { get; }

        public string TemplateId { get; set; }

        public string SavedToken { get; set; }

        /// <summary>
        /// Nullable, so no value is distinct from Guid.Empty.
        /// </summary>
        public Guid? Id { get; set; }

        public string Editing { get; set; }

        public GenerateFormRequest(string pageId, IPrincipal user)
        {
            PageId = pageId;
            User = user;
        }
    }
}
