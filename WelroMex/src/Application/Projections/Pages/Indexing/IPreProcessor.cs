/*
 * Read-only view of a pre-processor: its stages, status and start Instant, plus the IItem it
 * belongs to, which in turn lists its pre-processors.
 */
using System;
using System.Collections.Generic;
using NodaTime;
using PriraTor.WebApps.Indexing.Domain.PreProcessor;

namespace WelroMex.Application.Projections.Pages.Indexing
{
    internal interface IPreProcessor
    {
        Guid Id { get; }
        IEnumerable<IPreProcessorStage> Stages { get; }
        IItem Item { get; }
        PreProcessorStatus Status { get; }
        Instant Started { get; }
    }
}
