/*
 * Tracks the indexing quota of the loaded licence. PoolUpdater reads the quota option from a
 * licence's indexing module and stores it through QuotaRepository.UpdatePool as a pool keyed by
 * licence id and expiry date. QuotaFacade reads the pools back: it finds the current pool by
 * matching the loaded licence's id and expiry to a stored pool that has not yet expired.
 * CanProcess uses that pool to decide whether an action may run, and Process charges runs to it.
 * Update must have stored a pool for the licence before CanProcess can return true for a
 * quota-using action or Process can charge anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using NodaTime;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.Throughput.Queries;
using PriraTor.WebApps.Licensing;
using Serilog;

namespace PriraTor.WebApps.Indexing.Throughput
{
    public interface IQuotaFacade
    {
        Task<IEnumerable<IPoolSummary>> ActivePools();

        Task<IEnumerable<IPoolSummary>> ExpiredPools();

        /// <summary>
        /// Whether the action may run on the item: true for actions that consume no quota, else
        /// only while the current licence's pool has quota left.
        /// </summary>
        Task<bool> CanProcess(Guid itemId, string actionId);

        /// <summary>
        /// Charges the processor run to the current licence's pool.
        /// </summary>
        Task Process(Guid processorId, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Sets up the indexing quota pool of a licence.
    /// </summary>
    public interface IPoolUpdater
    {
        Task Update(License license, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Indexing quota: a licence's indexing ("RIA") module grants a pool of documents that actions
    /// sending files out (the maker's server, file export, integration upload) use up, one per
    /// processor run.
    /// </summary>
    public class QuotaFacade : IQuotaFacade
    {
        /// <summary>
        /// Both classes in this file use this name to find the indexing module in a licence.
        /// </summary>
        internal const string Module = "RIA";
        /// <summary>
        /// Names the module option that holds the pool size as an integer string; PoolUpdater
        /// parses it.
        /// </summary>
        internal const string QuotaOption = "MaxPages";

        private readonly QuotaRepository _repository;
        private readonly ILicenseManager _licenseManager;
        private readonly IPageManagementService _pageManagement;
        private readonly IndexingReadContext _read;
        private readonly IClock _clock;
        private readonly ILogger _logger = Log.ForContext<QuotaFacade>();

        public QuotaFacade(QuotaRepository repository, ILicenseManager licenseManager, IPageManagementService pageManagement, IndexingReadContext read)
        {
            _repository = repository;
            _licenseManager = licenseManager;
            _pageManagement = pageManagement;
            _read = read;
            // today() and charge timestamps both read this clock.
            _clock = SystemClock.Instance;
        }

        /// <summary>
        /// A pool whose expiry is today still counts as active, so it appears here and not in
        /// ExpiredPools until the next day.
        /// </summary>
        public async Task<IEnumerable<IPoolSummary>> ActivePools() =>
            (await _repository.GetPools(CancellationToken.None)).Where(p => p.Expiry >= today()).ToList();

        public async Task<IEnumerable<IPoolSummary>> ExpiredPools() =>
            (await _repository.GetPools(CancellationToken.None)).Where(p => p.Expiry < today()).ToList();

        public async Task<bool> CanProcess(Guid itemId, string actionId)
        {
            // The item's queue type narrows the search to the pages that hold it, so an action
            // with the same id on another page is not chosen.
            var typeId = await _read.Items.Where(i => i.Id == itemId).Select(i => i.Queue.TypeId).FirstOrDefaultAsync();
            var action = _pageManagement.GetPages()
                .OfType<IIndexingPage>()
                .Where(p => p.QueueTypes.Any(t => t.Id == typeId))
                .SelectMany(p => p.Actions)
                .FirstOrDefault(a => a.Id == actionId);

            // One quota-consuming stage is enough to require quota. An action that is not found on
            // those pages counts as consuming none, and the method allows it.
            if (action == null || !action.Stages.Any(ConsumesQuota))
                return true;

            // Null covers no licence, a disabled or missing module, a non-GUID licence id, and no
            // stored or unexpired pool; each of these forbids the action. Pool.HasQuota decides
            // what counts as quota left.
            var pool = await currentPool(CancellationToken.None);
            return pool != null && pool.HasQuota;
        }

        public async Task Process(Guid processorId, CancellationToken cancellationToken)
        {
            var pool = await currentPool(cancellationToken);
            if (pool == null)
            {
                // Without a pool nothing is recorded, so a later call for the same processor id
                // can still charge once a pool exists.
                _logger.Warning("No indexing quota pool to charge processor {processorId} to", processorId);
                return;
            }

            // Charge returns false when this processor id has already been charged, so repeated
            // calls for one run count once and log once.
            if (await _repository.Charge(pool.Id, processorId, _clock.GetCurrentInstant(), cancellationToken))
                _logger.Debug("Charged processor {processorId} to pool {poolId}", processorId, pool.Id);
        }

        /// <summary>
        /// Server, file export and upload stages send documents out and so use quota.
        /// </summary>
        internal static bool ConsumesQuota(IProcessorStage stage) =>
            stage is PriraTorServerStage || stage is ExportFileProcessorStage || stage is UploadProcessorStage;

        /// <summary>
        /// The pool of the loaded licence, when it is valid, grants indexing and has not expired.
        /// </summary>
        private async Task<Pool> currentPool(CancellationToken ct)
        {
            var license = _licenseManager.License;
            // These conditions repeat PoolUpdater's module and GUID checks, so only licences that
            // could have a stored pool get this far.
            if (license == null || !_licenseManager.TryGetModule(Module, out var module) || !module.Enabled || !Guid.TryParse(license.Id, out var id))
                return null;

            // The time of day is dropped. A renewed licence with a new expiry therefore matches
            // its own pool row, whose Used count starts at 0 when UpdatePool inserts it.
            var expiry = LocalDate.FromDateTime(license.Expiry);
            return (await _repository.GetPools(ct)).FirstOrDefault(p => p.License == id && p.Expiry == expiry && p.Expiry >= today());
        }

        /// <summary>
        /// The date comes from the system's default time zone, so the server's zone decides the day
        /// on which a pool turns expired.
        /// </summary>
        private LocalDate today() => _clock.GetCurrentInstant().InZone(DateTimeZoneProviders.Tzdb.GetSystemDefault()).Date;
    }

    public class PoolUpdater : IPoolUpdater
    {
        private readonly QuotaRepository _repository;
        private readonly ILicenseManager _licenseManager;
        private readonly ILogger _logger = Log.ForContext<PoolUpdater>();

        public PoolUpdater(QuotaRepository repository, ILicenseManager licenseManager)
        {
            _repository = repository;
            _licenseManager = licenseManager;
        }

        public async Task Update(License license, CancellationToken cancellationToken)
        {
            // Validity is read from the licence manager's status, not from the licence passed in.
            // A null licence skips this check and is logged by the next one.
            if (license != null && !_licenseManager.Status.Valid)
            {
                _logger.Warning("No indexing pool for licence {licence}: it is not valid", license.Id);
                return;
            }

            if (license == null || !Guid.TryParse(license.Id, out var id))
            {
                _logger.Warning("No indexing pool for licence {licence}: its id is not a GUID", license?.Id);
                return;
            }

            // The module name must match exactly.
            var module = license.LicensedModules.FirstOrDefault(m => m.Name == QuotaFacade.Module);
            if (module == null || !module.Enabled)
            {
                _logger.Debug("Licence {licence} grants no indexing", license.Id);
                return;
            }

            // When the option is missing or not an integer, quota stays 0. The pool is still
            // stored, and an existing pool's quota is set to 0. For example, "500" gives quota
            // 500.
            int.TryParse(module.Options.FirstOrDefault(o => o.Name == QuotaFacade.QuotaOption)?.Value, out var quota);
            // UpdatePool leaves Used unchanged on an existing pool, so running Update again for
            // the same licence changes only the quota.
            await _repository.UpdatePool(id, LocalDate.FromDateTime(license.Expiry), quota, cancellationToken);
            _logger.Information("Indexing pool of licence {licence} until {expiry}: quota {quota}", license.Id, license.Expiry, quota);
        }
    }
}
