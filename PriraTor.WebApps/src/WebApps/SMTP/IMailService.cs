using System;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.SMTP
{
    /// <summary>
    /// Runs the rules on received messages.
    /// </summary>
    public interface IMailService
    {
        /// <summary>
        /// Processes every message whose status the inclusion names (pending only when null).
        /// </summary>
        Task ProcessAllPending(CancellationToken cancellationToken, ProcessInclusion inclusion);

        /// <summary>
        /// Processes one message if its status is one the inclusion names (pending only when null).
        /// </summary>
        Task ProcessPending(Guid messageId, CancellationToken cancellationToken, ProcessInclusion inclusion);
    }
}
