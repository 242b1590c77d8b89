/*
 * Immutable request for one artifact of a DFA page. The handler resolves PageId and serves
 * Artifact renamed to pdf; SubmissionId is only stored.
 */
using MediatR;

namespace WelroMex.MVC.Commands.DFA
{
    public class DownloadArtifactRequest: IRequest<IDownloadArtifactResponse>
    {
        public DownloadArtifactRequest(string pageId, string submissionId, string artifact)
        {
            PageId = pageId;
            SubmissionId = submissionId;
            Artifact = artifact;
        }

        public string PageId { get; }
        public string SubmissionId { get; }
        public string Artifact { get;  }
    }
}
