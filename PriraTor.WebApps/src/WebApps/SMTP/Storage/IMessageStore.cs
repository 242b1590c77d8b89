using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.SMTP.Storage
{
    /// <summary>
    /// Keeps the raw content (RFC 5322) of received messages by message id.
    /// </summary>
    public interface IMessageStore
    {
        Task Save(Guid messageId, Stream content, CancellationToken cancellationToken);

        Task<Stream> Open(Guid messageId, CancellationToken cancellationToken);

        Task Delete(Guid messageId, CancellationToken cancellationToken);
    }
}
