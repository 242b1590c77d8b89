using System;
using WelroMex.API.Administration.PriraTor.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTor.Requests
{
    /// <summary>
    /// The handler answers with a Pool model; Guid.Empty is accepted here without a check.
    /// </summary>
    public class GetPoolRequest : IRequest<Pool>
    {
        public Guid Id { get; }

        public GetPoolRequest(Guid id)
        {
            Id = id;
        }
    }
}
