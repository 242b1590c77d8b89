/*
 * Wraps a pool id as a MediatR message for disabling, with no result for the sender.
 */
using System;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests
{
    public class DisablePoolRequest : IRequest
    {
        public Guid Id { get; }

        public DisablePoolRequest(Guid id)
        {
            Id = id;
        }
    }
}
