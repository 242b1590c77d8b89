/*
 * Immutable MediatR request that carries one Guid and is answered with a
 * GetImageFieldDataResponse.
 */
using System;
using MediatR;

namespace WelroMex.MVC.Partial.Requests
{
    public class GetImageFieldDataRequest : IRequest<GetImageFieldDataResponse>
    {
        /// <summary>
        /// Getter-only, so it is fixed once the constructor assigns it.
        /// </summary>
        public Guid Id { get; }

        public GetImageFieldDataRequest(Guid id)
        {
            Id = id;
        }
    }
}
