/*
 * Request to resume a queue on behalf of a user; ResumeQueueValidator requires a non-null Guid
 * QueueId.
 */
using System.Security.Principal;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class ResumeQueue : IRequest<Unit>
    {
        public string QueueId { get; }

        public IPrincipal User { get; }

        public ResumeQueue(string queueId, IPrincipal user)
        {
            QueueId = queueId;
            User = user;
        }
    }
}
