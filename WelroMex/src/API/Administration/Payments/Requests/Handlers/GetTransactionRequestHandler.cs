/*
 * Builds the administrative detail view of one payment transaction. The transaction is fetched by
 * sending a GetTransactionQuery through the mediator. The resulting Transaction is then flattened
 * into a TransactionDetail holding the charge amount and type, the provider response fields, the
 * source page, the owning instance summary read from a repository, and the response metadata
 * converted through AutoMapper.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Payments;
using PriraTor.WebApps.API.Contracts.Shared.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Mapping;
using PriraTor.WebApps.Payments.Charge;
using PriraTor.WebApps.Payments.Transactions;
using PriraTor.WebApps.Payments.Transactions.Query;
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    public class GetTransactionRequestHandler : IRequestHandler<GetTransactionRequest, TransactionDetail>
    {
        /// <summary>
        /// Built once for the type and shared by every handler instance. Its only configuration is
        /// MetadataProfile, which supplies the mapping mapMetadata relies on.
        /// </summary>
        private static readonly IMapper Mapper =
            new MapperConfiguration(expression => { expression.AddProfile<MetadataProfile>(); })
                .CreateMapper();

        private readonly IMediator _mediator;
        private readonly IPaymentProviderInstanceRepository _instanceRepository;
        private readonly IPaymentProviderInstanceRepository _providerRepository;

        public GetTransactionRequestHandler(IMediator mediator, IPaymentProviderInstanceRepository instanceRepository,
            IPaymentProviderInstanceRepository providerRepository)
        {
            _mediator = mediator;
            _instanceRepository = instanceRepository;
            _providerRepository = providerRepository;
        }

        public async Task<TransactionDetail> Handle(GetTransactionRequest request,
            CancellationToken cancellationToken)
        {
            return await getResult(request);
        }

        private async Task<TransactionDetail> getResult(GetTransactionRequest request)
        {
            // The query is sent without the cancellation token, so cancelling the request does not
            // stop this lookup.
            var result = await _mediator.Send(new GetTransactionQuery(request.Id));
            return await mapResult(result);
        }

        /// <summary>
        /// Credit is true only for ChargeType.Credit; Status is Accepted only when the provider
        /// response reported success, every other outcome is Rejected.
        /// </summary>
        private async Task<TransactionDetail> mapResult(Transaction transaction) => new TransactionDetail
        {
            Id = transaction.Id,
            Instance = await getInstance(transaction.InstanceId),
            Timestamp = transaction.Timestamp,
            Amount = transaction.Charge.Amount,
            Currency = transaction.Charge.Currency,
            Credit = transaction.Charge.Type == ChargeType.Credit,
            Reference = transaction.Response.Reference,
            PageId = transaction.Source.PageId,
            Status = transaction.Response.Success ? TransactionStatus.Accepted : TransactionStatus.Rejected,
            Metadata = mapMetadata(transaction.Response.Data),
            Message = transaction.Response.Message,
            ResponseCode = transaction.Response.ResponseCode
        };

        private MetadataItemModel[] mapMetadata(PriraTor.WebApps.Metadata.IMetadataCollection responseData)
        {
            // Missing response data maps to an empty array rather than null, so Metadata can be
            // iterated without a check.
            if (responseData == null)
                return Array.Empty<MetadataItemModel>();
            // The collection is copied to an array first and then mapped as a whole to
            // MetadataItemModel[].
            return Mapper.Map<MetadataItemModel[]>(responseData.ToArray());
        }

        private Task<InstanceSummaryModel> getInstance(Guid instanceId)
        {
            // The instance is read through _providerRepository, the repository passed as the
            // constructor's third argument.
            var providers = _providerRepository.Get(instanceId);
            // The repository call is synchronous, so the summary is wrapped in an already
            // completed task to fit the awaited use in mapResult.
            return Task.FromResult(new InstanceSummaryModel
            {
                Id = providers.Id.ToString(),
                Name = providers.Name,
                Description = providers.Description,
                Enabled = providers.Enabled,
                ProviderId = providers.ProviderId
            });
        }
    }
}
