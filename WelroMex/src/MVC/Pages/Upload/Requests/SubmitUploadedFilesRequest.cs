/*
 * A request carrying the posted form and the page and session to commit, and the response that
 * reports the committed files.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using MediatR;

namespace WelroMex.MVC.Pages.Upload.Requests
{
    public class SubmitUploadedFilesRequest : IRequest<SubmitUploadedFilesResponse>
    {
        public FormCollection FormCollection { get; }
        public string PageId { get; }
        public string SessionId { get; }

        public SubmitUploadedFilesRequest(FormCollection formCollection, string pageId, string sessionId)
        {
            FormCollection = formCollection;
            PageId = pageId;
            SessionId = sessionId;
        }
    }

    public class SubmitUploadedFilesResponse
    {
        /// <summary>
        /// When built by the submit handler, this equals the number of names in Files.
        /// </summary>
        public int Count { get; set; }
        public IEnumerable<string> Files { get; set; }
    }
}
