using System;
using System.Collections.Generic;
using MediatR;

namespace PriraTor.WebApps.Payments.Transactions.Query
{
    /// <summary>
    /// One page of transactions, newest first; of one provider instance where it is given.
    /// </summary>
    public class GetTransactionsQuery : IRequest<IEnumerable<Transaction>>
    {
        public int Skip { get; set; }

        public int Take { get; set; }

        public Guid? InstanceId { get; set; }
    }
}
