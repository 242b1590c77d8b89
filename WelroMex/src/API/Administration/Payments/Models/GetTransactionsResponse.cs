/*
 * Returns transaction summaries alongside a Count and summaries of the related provider instances.
 */
namespace WelroMex.API.Administration.Payments.Models
{
    public class GetTransactionsResponse
    {
        public long Count { get; set; }

        public TransactionSummary[] Transactions { get; set; }

        public InstanceSummaryModel[] Instances { get; set; }
    }
}
