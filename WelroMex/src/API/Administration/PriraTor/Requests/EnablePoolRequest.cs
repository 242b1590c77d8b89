/*
 * Wraps a pool id as a MediatR message for enabling, with no result for the sender.
 */
using System;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests
{
    public class EnablePoolRequest : IRequest
    {
        public Guid Id { get; }

        public EnablePoolRequest(Guid id)
        {
            Id = id;
        }
    }
}
