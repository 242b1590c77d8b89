/*
 * Answers a paged admin query for payment transactions by sending two MediatR queries
 * concurrently, one for the overall count and one for a page. Each transaction on the page is
 * flattened into a TransactionSummary. The distinct instance ids on that page are matched against
 * every instance in the repository to build instance summaries. The response carries the count,
 * the page and those summaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Payments;
using PriraTor.WebApps.Payments.Charge;
using PriraTor.WebApps.Payments.Transactions;
using PriraTor.WebApps.Payments.Transactions.Query;
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    /// <summary>
    /// Returns one page of transaction summaries with the overall count and summaries of the
    /// instances the page refers to.
    /// </summary>
    public class GetTransactionsRequestHandler : IRequestHandler<GetTransactionsRequest,
        GetTransactionsResponse>
    {
        private readonly IMediator _mediator;
        private readonly IPaymentProviderInstanceRepository _instanceRepository;

        public GetTransactionsRequestHandler(IMediator mediator, IPaymentProviderInstanceRepository instanceRepository)
        {
            _mediator = mediator;
            _instanceRepository = instanceRepository;
        }

        public async Task<GetTransactionsResponse> Handle(GetTransactionsRequest request,
            CancellationToken cancellationToken)
        {
            var total = getTotal(request);
            var results = getResults(request);
            // Count and page queries are started before either is awaited and run side by side;
            // both must finish before the response is built.
            await Task.WhenAll(total, results);
            // After WhenAll both tasks are complete, so reading Result does not block.
            // results.Result is a lazy Select and is enumerated twice here, so mapResults runs
            // again on each enumeration.
            return await Task.FromResult(new GetTransactionsResponse
            {
                Count = total.Result,
                Transactions = results.Result.ToArray(),
                Instances = getInstances(results.Result.Select(s => s.InstanceId).Distinct()).ToArray()
            });
        }

        /// <summary>
        /// Only instances whose id appears in ids are returned. An id with no matching instance
        /// adds nothing, so Instances can be shorter than the set of distinct ids on the page.
        /// </summary>
        private IEnumerable<InstanceSummaryModel> getInstances(IEnumerable<Guid> ids)
        {
            // All instances are loaded and filtered in memory; deleted instances are kept so older
            // transactions still resolve.
            return _instanceRepository.GetAll().Where(i => ids.Contains(i.Id))
                .Select(i => new InstanceSummaryModel
                {
                    Id = i.Id.ToString(), Enabled = i.Enabled, Name = i.Name, Description = i.Description,
                    ProviderId = i.ProviderId
                });
        }

        /// <summary>
        /// The count query is built without any value from request, so Skip, Take and Filter do not
        /// change Count.
        /// </summary>
        private async Task<long> getTotal(GetTransactionsRequest request) =>
            await _mediator.Send(new GetTotalTransactionsQuery());

        private async Task<IEnumerable<TransactionSummary>> getResults(GetTransactionsRequest request)
        {
            // Missing paging values default to skip 0 and take 100; for example, Skip 200 with no
            // Take asks for rows 201 to 300. Filter is passed through unchanged as the instance
            // id.
            var query = new GetTransactionsQuery
            {
                Skip = request.Skip ?? 0,
                Take = request.Take ?? 100,
                InstanceId = request.Filter
            };

            return (await _mediator.Send(query))
                .Select(mapResults);
        }

        /// <summary>
        /// Unlike the detail view, no metadata, message or response code is copied into the
        /// summary.
        /// </summary>
        private TransactionSummary mapResults(Transaction transaction)
        {
            return new TransactionSummary
            {
                Id = transaction.Id,
                InstanceId = transaction.InstanceId,
                Timestamp = transaction.Timestamp,
                Amount = transaction.Charge.Amount,
                Currency = transaction.Charge.Currency,
                Credit = transaction.Charge.Type == ChargeType.Credit,
                Reference = transaction.Response.Reference,
                PageId = transaction.Source.PageId,
                Status = transaction.Response.Success ? TransactionStatus.Accepted : TransactionStatus.Rejected,
            };
        }
    }
}
