/*
 * A request for every file in one page's upload session, and the response holding their models.
 */
using System.Collections.Generic;
using MediatR;

namespace WelroMex.MVC.Pages.Upload.Requests
{
    public class GetSessionFilesRequest : IRequest<GetSessionFilesResponse>
    {
        public string PageId { get; }
        public string SessionId { get; }

        public GetSessionFilesRequest(string pageId, string sessionId)
        {
            PageId = pageId;
            SessionId = sessionId;
        }
    }

    public class GetSessionFilesResponse
    {
        /// <summary>
        /// The session-files handler sets this to a deferred Select, so the models are rebuilt on
        /// each enumeration.
        /// </summary>
        public IEnumerable<UploadFile> Files { get; set; }
    }
}
