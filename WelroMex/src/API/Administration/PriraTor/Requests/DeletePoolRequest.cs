/*
 * Wraps a pool id as a MediatR message for deletion; its handler returns no value.
 */
using System;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests
{
    public class DeletePoolRequest : IRequest
    {
        public Guid Id { get; }

        public DeletePoolRequest(Guid id)
        {
            Id = id;
        }
    }
}
