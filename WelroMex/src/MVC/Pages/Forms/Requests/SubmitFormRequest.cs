/*
 * Bundles the posted form fields, the page id and the user for a handler that returns a
 * SubmitResultModel.
 */
using System.Collections.Specialized;
using System.Security.Principal;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests
{
    public class SubmitFormRequest : IRequest<SubmitResultModel>
    {
        /// <summary>
        /// Field key paired with the Actions constants below, whose defined values are save, submit
        /// and cancel.
        /// </summary>
        public const string ActionKey = "ewa.action";

        public SubmitFormRequest(NameValueCollection form, string pageId, IPrincipal user)
        {
            User = user;
            PageId = pageId;
            Form = form;
        }

        public string SessionId { get; }

        public string PageId { get; }

        public NameValueCollection Form { get; }

        public IPrincipal User { get; }

        public struct Actions
        {
            public const string Save = "save";
            public const string Submit = "submit";
            public const string Cancel = "cancel";
        }
    }
}
