/*
 * Wraps a pool id as a MediatR query; sending it yields the Pool its handler produces.
 */
using System;
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests
{
    public class GetPoolRequest : IRequest<Pool>
    {
        public Guid Id { get; }

        public GetPoolRequest(Guid id)
        {
            Id = id;
        }
    }
}
