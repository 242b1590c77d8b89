using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Integrations.PriraTor
{
    public interface IPriraTorServerUploadFacade
    {
        /// <summary>
        /// Sends the files, as one batch, to the route of the target (an instance or a pool).
        /// </summary>
        Task Upload(Guid targetId, TargetRoute route, IEnumerable<IFileInfo> files, CancellationToken cancellationToken);
    }
}
