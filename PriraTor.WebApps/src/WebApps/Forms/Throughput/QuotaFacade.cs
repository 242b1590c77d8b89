using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NodaTime;
using PriraTor.WebApps.Forms.Throughput.Queries;

namespace PriraTor.WebApps.Forms.Throughput
{
    /// <summary>
    /// The quota of form submissions: pools that have not expired grant it, the one expiring first is
    /// used first.
    /// </summary>
    public interface IQuotaFacade
    {
        /// <summary>
        /// A pool that has not expired has quota left.
        /// </summary>
        Task<bool> CanProcess();

        /// <summary>
        /// Charges the submission to the first pool with quota left, once; false when none has any.
        /// </summary>
        Task<bool> Process(Guid submissionId, CancellationToken cancellationToken);

        Task<IEnumerable<IPoolSummary>> ActivePools();

        Task<IEnumerable<IPoolSummary>> ExpiredPools();
    }

    public class QuotaFacade : IQuotaFacade
    {
        private readonly IThroughputRepository _repository;

        public QuotaFacade(IThroughputRepository repository)
        {
            _repository = repository;
        }

        public async Task<bool> CanProcess() => (await ActivePools()).Any(p => p.UsedQuota < p.TotalQuota);

        public async Task<bool> Process(Guid submissionId, CancellationToken cancellationToken)
        {
            foreach (var pool in (await ActivePools()).Where(p => p.UsedQuota < p.TotalQuota))
            {
                if (await _repository.Charge(pool.Id, submissionId, cancellationToken))
                    return true;
            }

            return false;
        }

        public async Task<IEnumerable<IPoolSummary>> ActivePools() =>
            (await _repository.GetPools(CancellationToken.None)).Where(p => p.Expiry >= today()).ToList();

        public async Task<IEnumerable<IPoolSummary>> ExpiredPools() =>
            (await _repository.GetPools(CancellationToken.None)).Where(p => p.Expiry < today()).ToList();

        private static LocalDate today() => LocalDate.FromDateTime(DateTime.Today);
    }
}
