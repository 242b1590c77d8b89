/*
 * Wraps an instance id as a MediatR query; sending it yields the Instance its handler produces.
 */
using System;
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests
{
    public class GetInstanceRequest : IRequest<Instance>
    {
        public Guid Id { get; }

        public GetInstanceRequest(Guid id)
        {
            Id = id;
        }
    }
}
