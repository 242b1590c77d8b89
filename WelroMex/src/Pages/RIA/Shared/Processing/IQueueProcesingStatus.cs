/*
 * Per-queue processing state, mapping string item keys to item processing statuses.
 */
using System.Collections.Generic;

namespace WelroMex.Pages.RIA.Shared.Processing
{
    internal interface IQueueProcesingStatus
    {
        IReadOnlyDictionary<string, IItemProcessingStatus> Items { get; }
    }
}
