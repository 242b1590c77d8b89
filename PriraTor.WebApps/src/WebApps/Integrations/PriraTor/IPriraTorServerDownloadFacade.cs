using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Integrations.PriraTor
{
    public interface IPriraTorServerDownloadFacade
    {
        /// <summary>
        /// Fetches the processed files of the given names, each with its XML metadata beside it,
        /// into a local temporary folder.
        /// </summary>
        Task<RetrievedFiles> GetFiles(Guid targetId, PathConfiguration paths, IEnumerable<string> names, CancellationToken cancellationToken);
    }
}
