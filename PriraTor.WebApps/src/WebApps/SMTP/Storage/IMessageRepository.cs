using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.SMTP.Storage
{
    /// <summary>
    /// The list of received messages and their status.
    /// </summary>
    public interface IMessageRepository
    {
        Task Add(ReceivedMessage message, CancellationToken cancellationToken);

        /// <summary>
        /// The message with this id, or null.
        /// </summary>
        Task<ReceivedMessage> Get(Guid messageId, CancellationToken cancellationToken);

        /// <summary>
        /// The messages in any of the statuses, oldest first.
        /// </summary>
        Task<IReadOnlyList<ReceivedMessage>> GetByStatus(IEnumerable<MailItemStatus> statuses, CancellationToken cancellationToken);

        Task UpdateStatus(Guid messageId, MailItemStatus status, CancellationToken cancellationToken);
    }
}
