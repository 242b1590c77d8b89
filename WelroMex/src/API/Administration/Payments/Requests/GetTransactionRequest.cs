using System;
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests
{
    /// <summary>
    /// Fetches the full detail of one transaction by its id.
    /// </summary>
    public class GetTransactionRequest : IRequest<TransactionDetail>
    {
        public GetTransactionRequest(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
    }
}
