/*
 * Minimal read-only view of a processor: its Guid id and platform ProcessorStatus.
 */
using PriraTor.WebApps.Indexing.Domain.Processor;
using System;

namespace WelroMex.Application.Projections.Pages.Indexing
{
    internal interface IProcessor
    {
        Guid Id { get; }
        ProcessorStatus Status { get; }
    }
}
