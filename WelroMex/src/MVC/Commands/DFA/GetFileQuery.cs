/*
 * Carries a request for one stored upload: a base64-encoded session id, a page key matched against
 * page UrlName, and an upload id prefix.
 */
using MediatR;

namespace WelroMex.MVC.Commands.DFA
{
    public class GetFileQuery : IRequest<GetFileQueryResponse>
    {
        public string Session { get; }
        public string PageKey { get; }
        public string UploadId { get; }

        public GetFileQuery(string session, string pageKey, string uploadId)
        {
            Session = session;
            PageKey = pageKey;
            UploadId = uploadId;
        }
    }
}
