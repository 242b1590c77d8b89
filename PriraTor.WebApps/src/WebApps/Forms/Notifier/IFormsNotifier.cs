using System;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Forms.Notifier
{
    /// <summary>
    /// Tells the contact of a form about it: that it was sent to them, that it was rejected, or that
    /// it is still waiting.
    /// </summary>
    public interface IFormsNotifier
    {
        Task Dispatch(Guid formId, CancellationToken cancellationToken);

        Task Rejected(Guid formId, CancellationToken cancellationToken);

        Task Remind(Guid formId, CancellationToken cancellationToken);
    }
}
