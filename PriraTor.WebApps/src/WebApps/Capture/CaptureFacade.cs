/*
 * Keeps one throughput pool per licence in the capture database and decides whether a registered
 * device may capture. UpdatePools turns a licence's capture module into a pool row keyed by the
 * licence id and its expiry date, with the quota read from the module options. CanCapture first
 * looks the device up in the registry, then finds the pool matching the current licence and
 * compares its consumption with its quota. Both sides build the same key from a licence, its GUID
 * id and its expiry as a date, so a pool is found only while the licence keeps that id and expiry.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NodaTime;
using PriraTor.WebApps.Capture.Devices;
using PriraTor.WebApps.Capture.Throughput;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Licensing;
using Serilog;

namespace PriraTor.WebApps.Capture
{
    /// <summary>
    /// The licence module "MCD" grants capture: its "MaxPages" option is the quota of the pool of
    /// each licence, which lasts until the licence expires. A pool counts for the current licence
    /// only (same licence id and expiry), as the administration lists it.
    /// </summary>
    public partial class CaptureFacade : ICaptureFacade
    {
        private const string QuotaOption = "MaxPages";

        private readonly ThroughputRepository _repository;
        private readonly ICaptureDevicesService _devices;
        private readonly ILicenseManager _licenseManager;
        private readonly IFilesystemFacade _filesystem;
        private readonly ILogger _logger = Log.ForContext<CaptureFacade>();

        public CaptureFacade(ThroughputRepository repository, ICaptureDevicesService devices, ILicenseManager licenseManager, IFilesystemFacade filesystem)
        {
            _repository = repository;
            _devices = devices;
            _licenseManager = licenseManager;
            _filesystem = filesystem;
        }

        public async Task UpdatePools(License license, CancellationToken ct)
        {
            // A null licence passes this check and is turned away by the next one, logged as
            // having no GUID id.
            if (license != null && !_licenseManager.Status.Valid)
            {
                _logger.Warning("No capture pool for licence {licence}: it is not valid", license.Id);
                return;
            }

            if (license == null || !Guid.TryParse(license.Id, out var id))
            {
                _logger.Warning("No capture pool for licence {licence}: its id is not a GUID", license?.Id);
                return;
            }

            // Without an enabled capture module no pool is written, so an existing pool keeps its
            // earlier quota.
            var module = license.LicensedModules.FirstOrDefault(m => m.Name == CaptureDeviceService.Module);
            if (module == null || !module.Enabled)
            {
                _logger.Debug("Licence {licence} grants no capture", license.Id);
                return;
            }

            // A missing or non-numeric option leaves quota at 0, which still creates or updates
            // the pool; a pool with quota 0 never allows capture in CanCapture.
            long.TryParse(module.Options.FirstOrDefault(option => option.Name == QuotaOption)?.Value, out var quota);
            // Only the date part of the expiry is kept: a renewal with the same id and expiry date
            // updates the quota of the existing pool, while a new expiry date opens a new pool
            // with nothing consumed.
            await _repository.UpdatePool(id, LocalDate.FromDateTime(license.Expiry), quota, ct);
            _logger.Information("Capture pool of licence {licence} until {expiry}: quota {quota}", license.Id, license.Expiry, quota);
        }

        public async Task<bool> CanCapture(DeviceId device)
        {
            // An unregistered device is refused before the database is touched.
            if (await _devices.Get(device) == null)
            {
                return false;
            }

            var pool = await currentPool(CancellationToken.None);
            // Capture is allowed while Consumed is below Quota: with quota 500, 499 consumed
            // allows one more and 500 does not.
            return pool != null && pool.Usage.Consumed < pool.Usage.Quota;
        }

        /// <summary>
        /// The pool of the current licence, when that licence is valid, grants capture and has not
        /// expired.
        /// </summary>
        private async Task<IThroughputPool> currentPool(CancellationToken ct)
        {
            var license = _licenseManager.License;
            // Yields null, hence no capture, when the capture module is missing or disabled or the
            // licence id is not a GUID.
            if (!_licenseManager.TryGetModule(CaptureDeviceService.Module, out var module) || !module.Enabled ||
                !Guid.TryParse(license.Id, out var id))
            {
                return null;
            }

            var expiry = LocalDate.FromDateTime(license.Expiry);
            // The expiry day itself still counts; only an expiry before today ends the pool.
            if (expiry < LocalDate.FromDateTime(DateTime.Today))
            {
                return null;
            }

            // Matches on both licence and expiry date, the same key UpdatePools writes, so pools
            // of earlier expiries of the same licence are ignored.
            return (await _repository.GetPools(ct)).FirstOrDefault(pool => pool.License == id && pool.Expiry == expiry);
        }
    }
}
