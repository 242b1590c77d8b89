/*
 * Request for processor status models for a set of processor Guids, answered as a dictionary keyed
 * by Guid; its validator rejects a null or empty array.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using MediatR;
using WelroMex.API.Pages.Indexing.Models;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetItemProcessorStatusRequest : IRequest<Dictionary<Guid, ItemProcessorStatusModel>>
    {
        public Guid[] Processors { get; }

        public GetItemProcessorStatusRequest(Guid[] processors)
        {
            Processors = processors;
        }
    }
}
