/*
 * Per-page processing state, mapping string queue keys to queue processing statuses.
 */
using System.Collections.Generic;

namespace WelroMex.Pages.RIA.Shared.Processing
{
    internal interface IPageProcessingStatus
    {
        IReadOnlyDictionary<string, IQueueProcesingStatus> Queues { get; }
    }
}
