/*
 * Request to close a queue on behalf of a user, returning Unit; CloseQueueValidator requires a
 * non-null Guid QueueId.
 */
using System.Security.Principal;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class CloseQueue : IRequest<Unit>
    {
        public string QueueId { get; }

        public IPrincipal User { get; }

        public CloseQueue(string queueId, IPrincipal user)
        {
            QueueId = queueId;
            User = user;
        }
    }
}
