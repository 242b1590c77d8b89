/*
 * Immutable delete request. Its handler maps Session and PageKey to a session folder and deletes
 * the first file whose name starts with UploadId.
 */
using MediatR;

namespace WelroMex.MVC.Commands.DFA
{
    public class DeleteFileCommand : IRequest<bool>
    {
        public string Session { get; }
        public string PageKey { get; }
        public string UploadId { get;  }

        public DeleteFileCommand(string session, string pageKey, string uploadId)
        {
            Session = session;
            PageKey = pageKey;
            UploadId = uploadId;
        }
    }
}
