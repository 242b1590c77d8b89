/*
 * Request to suspend a queue on behalf of a user; SuspendQueueValidator requires a non-null Guid
 * QueueId.
 */
using System.Security.Principal;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class SuspendQueue : IRequest<Unit>
    {
        public string QueueId { get; }

        public IPrincipal User { get; }

        public SuspendQueue(string queueId, IPrincipal user)
        {
            QueueId = queueId;
            User = user;
        }
    }
}
