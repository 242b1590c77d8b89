using System.Collections.Generic;

namespace PriraTor.WebApps.Common.Infrastructure.Bus
{
    /// <summary>
    /// Queues messages for publication; a bus that is also an <see cref="IUnitOfWork"/> sends them on Commit.
    /// </summary>
    public interface IBus
    {
        void Publish(object message);

        void Publish(IEnumerable<object> messages);
    }
}
