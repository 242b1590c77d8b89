/*
 * Carries the page, upload session and file name that identify one uploaded file to remove; the
 * answer is that file's model.
 */
using MediatR;

namespace WelroMex.MVC.Pages.Upload.Requests
{
    public class DeleteUploadFileRequest : IRequest<UploadFile>
    {
        public string PageId { get; }
        public string SessionId { get; }
        public string Name { get; }

        public DeleteUploadFileRequest(string pageId, string sessionId, string name)
        {
            PageId = pageId;
            SessionId = sessionId;
            Name = name;
        }
    }
}
