/*
 * Three MediatR handlers answer the transaction queries, each by passing its parameters straight
 * to a SqliteTransactionRepository built from the connection string it is given. The handlers
 * share no state, and every repository call opens its own context.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace PriraTor.WebApps.Payments.Transactions.Query
{
    /// <summary>
    /// Read the transaction store of the connection string the payments module hands in.
    /// </summary>
    public class GetTransactionQueryHandler : IRequestHandler<GetTransactionQuery, Transaction>
    {
        private readonly ITransactionRepository _repository;

        public GetTransactionQueryHandler(string connectionString)
        {
            // Built directly rather than injected, so these handlers read SQLite whatever
            // ITransactionRepository the payment service writes through.
            _repository = new SqliteTransactionRepository(connectionString);
        }

        public Task<Transaction> Handle(GetTransactionQuery request, CancellationToken cancellationToken) =>
            _repository.Get(request.Id);
    }

    public class GetTransactionsQueryHandler : IRequestHandler<GetTransactionsQuery, IEnumerable<Transaction>>
    {
        private readonly ITransactionRepository _repository;

        public GetTransactionsQueryHandler(string connectionString)
        {
            _repository = new SqliteTransactionRepository(connectionString);
        }

        /// <summary>
        /// Skip and Take reach the repository unchanged. Take 0 gives an empty page, and a null
        /// InstanceId lists the transactions of all instances.
        /// </summary>
        public Task<IEnumerable<Transaction>> Handle(GetTransactionsQuery request, CancellationToken cancellationToken) =>
            _repository.List(request.Skip, request.Take, request.InstanceId);
    }

    public class GetTotalTransactionsQueryHandler : IRequestHandler<GetTotalTransactionsQuery, long>
    {
        private readonly ITransactionRepository _repository;

        public GetTotalTransactionsQueryHandler(string connectionString)
        {
            _repository = new SqliteTransactionRepository(connectionString);
        }

        /// <summary>
        /// Counts every stored transaction, without filtering by instance.
        /// </summary>
        public Task<long> Handle(GetTotalTransactionsQuery request, CancellationToken cancellationToken) =>
            _repository.Count();
    }
}
