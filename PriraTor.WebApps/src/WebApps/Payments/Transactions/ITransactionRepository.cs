using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Payments.Transactions
{
    public interface ITransactionRepository
    {
        Task Add(Transaction transaction);

        /// <summary>
        /// The transaction with the id, or null.
        /// </summary>
        Task<Transaction> Get(Guid id);

        /// <summary>
        /// One page of transactions, newest first; of one provider instance where it is given.
        /// </summary>
        Task<IEnumerable<Transaction>> List(int skip, int take, Guid? instanceId);

        Task<long> Count();
    }
}
