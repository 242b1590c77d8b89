/*
 * A request to add one named file's content stream to a page's upload session, and the response
 * listing the resulting file models.
 */
using System.Collections.Generic;
using System.IO;
using MediatR;

namespace WelroMex.MVC.Pages.Upload.Requests
{
    public class UploadFilesRequest : IRequest<UploadFilesResponse>
    {
        public string PageId { get; }
        public string SessionId { get; }
        public string Name { get; }
        /// <summary>
        /// Unlike the identifiers, Data can still be set after construction.
        /// </summary>
        public Stream Data { get; set; }

        public UploadFilesRequest(string pageId, string sessionId, string name, Stream data)
        {
            PageId = pageId;
            SessionId = sessionId;
            Name = name;
            Data = data;
        }
    }

    public class UploadFilesResponse
    {
        public IEnumerable<UploadFile> Files { get; set; }
    }
}
