/*
 * Carries the session and page id for a file upload request; both must be non-null, though empty
 * strings are accepted.
 */
using System;
using System.Web;
using MediatR;

namespace WelroMex.MVC.Commands.DFA
{
    public class UploadFileCommand : IRequest<UploadFileResponse>
    {
        public string Session { get; }
        public string PageId { get; }

        public UploadFileCommand(string session, string pageId)
        {
            Session = session ?? throw new ArgumentNullException(nameof(session));
            PageId = pageId ?? throw new ArgumentNullException(nameof(pageId));
        }
    }
}
