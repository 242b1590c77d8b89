using System;
using MediatR;

namespace PriraTor.WebApps.Payments.Transactions.Query
{
    /// <summary>
    /// One transaction by its id; null when there is none.
    /// </summary>
    public class GetTransactionQuery : IRequest<Transaction>
    {
        public GetTransactionQuery(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
    }
}
