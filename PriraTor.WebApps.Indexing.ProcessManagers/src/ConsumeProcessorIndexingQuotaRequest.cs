/*
 * MediatR request that carries only the id of the processor whose indexing quota the handler may
 * consume.
 */
using System;
using MediatR;

namespace PriraTor.WebApps.Indexing.ProcessManagers.Processing.Requests
{
    public class ConsumeProcessorIndexingQuotaRequest : IRequest
    {
        public Guid ProcessorId { get; }

        public ConsumeProcessorIndexingQuotaRequest(Guid processorId)
        {
            ProcessorId = processorId;
        }
    }
}
