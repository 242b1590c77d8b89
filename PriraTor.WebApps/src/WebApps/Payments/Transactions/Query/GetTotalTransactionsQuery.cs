using MediatR;

namespace PriraTor.WebApps.Payments.Transactions.Query
{
    /// <summary>
    /// The number of stored transactions.
    /// </summary>
    public class GetTotalTransactionsQuery : IRequest<long>
    {
    }
}
