/*
 * Turns a licence into a pool of form submissions in the throughput store. Update checks, in
 * order, that the licence manager's status is valid, that the licence id parses as a GUID, and
 * that the "DFA" module is present and enabled. A failed check logs and returns without touching
 * the store. Otherwise the module's "MaxPages" option becomes the quota of the pool keyed by
 * licence id and expiry date.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NodaTime;
using PriraTor.WebApps.Licensing;
using Serilog;

namespace PriraTor.WebApps.Forms.Throughput
{
    /// <summary>
    /// Makes the pool of form submissions that a licence grants.
    /// </summary>
    public interface IPoolUpdater
    {
        Task Update(License license, CancellationToken cancellationToken);
    }

    /// <summary>
    /// The licence module "DFA" grants forms: its "MaxPages" option is the number of submissions of
    /// the pool of each licence, which lasts until the licence expires.
    /// </summary>
    public class PoolUpdater : IPoolUpdater
    {
        internal const string Module = "DFA";
        private const string QuotaOption = "MaxPages";

        private readonly IThroughputRepository _repository;
        private readonly ILicenseManager _licenseManager;
        private readonly ILogger _logger = Log.ForContext<PoolUpdater>();

        public PoolUpdater(IThroughputRepository repository, ILicenseManager licenseManager)
        {
            _repository = repository;
            _licenseManager = licenseManager;
        }

        public async Task Update(License license, CancellationToken cancellationToken)
        {
            if (license != null && !_licenseManager.Status.Valid)
            {
                _logger.Warning("No forms pool for licence {licence}: it is not valid", license.Id);
                return;
            }

            if (license == null || !Guid.TryParse(license.Id, out var id))
            {
                _logger.Warning("No forms pool for licence {licence}: its id is not a GUID", license?.Id);
                return;
            }

            var module = license.LicensedModules.FirstOrDefault(m => m.Name == Module);
            if (module == null || !module.Enabled)
            {
                _logger.Debug("Licence {licence} grants no forms", license.Id);
                return;
            }

            // int.TryParse leaves quota at 0 when the option is missing or not a whole number, so
            // such a licence gets a pool that can't be charged. A value of "500" gives a quota of
            // 500.
            int.TryParse(module.Options.FirstOrDefault(option => option.Name == QuotaOption)?.Value, out var quota);
            // Only the date part of the expiry is kept. Calling Update again for the same licence
            // and expiry changes the quota of the existing pool.
            await _repository.UpdatePool(id, LocalDate.FromDateTime(license.Expiry), quota, cancellationToken);
            _logger.Information("Forms pool of licence {licence} until {expiry}: quota {quota}", license.Id, license.Expiry, quota);
        }
    }
}
