/*
 * A request naming one file in a page's upload session, and the response that pairs the file's
 * model with its content stream.
 */
using System;
using System.IO;
using MediatR;

namespace WelroMex.MVC.Pages.Upload.Requests
{
    public class DownloadFileRequest : IRequest<DownloadFileResponse>
    {
        public string PageId { get; }
        public string SessionId { get; }
        public string Name { get; }

        public DownloadFileRequest(string pageId, string sessionId, string name)
        {
            PageId = pageId;
            SessionId = sessionId;
            Name = name;
        }
    }

    public class DownloadFileResponse : IDisposable
    {
        public UploadFile File { get; set; }

        public Stream Data { get; set; }

        /// <summary>
        /// The response owns Data, and disposing it closes the stream, so callers should dispose
        /// only after the content has been sent.
        /// </summary>
        public void Dispose()
        {
            Data?.Dispose();
        }
    }
}
