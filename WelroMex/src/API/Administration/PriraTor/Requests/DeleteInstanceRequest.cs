/*
 * Carries an instance id to a MediatR handler whose only result is Unit.
 */
using System;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests
{
    public class DeleteInstanceRequest : IRequest<Unit>
    {
        public Guid Id { get; }

        public DeleteInstanceRequest(Guid id)
        {
            Id = id;
        }
    }
}
