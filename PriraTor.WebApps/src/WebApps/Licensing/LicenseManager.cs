/*
 * Reads a licence stream, validates it, and publishes the licence and its status, which module
 * lookups then consult.
 */
using System;
using System.IO;
using System.Linq;
using PriraTor.WebApps.Licensing.Contracts;
using PriraTor.WebApps.Licensing.Infrastructure;
using Serilog;

namespace PriraTor.WebApps.Licensing
{
    /// <summary>
    /// Checks a licence with the licence library (signature, host name, expiry) when it is loaded.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        private readonly ILogger _logger = Log.ForContext<LicenseManager>();

        public License License { get; private set; }

        public ILicenseStatus Status { get; private set; } = LicenseStatus.NotFound;

        public void Load(Stream licenseFile)
        {
            // This throws before any state changes, so a bad file leaves the previous License and
            // Status in place.
            var model = LicenseFile.Read(licenseFile);
            var result = model.IsLicenseValid();
            if (!result.IsValid)
                _logger.Warning("Licence {licence} is not valid: {error}", model.LicenseID, result.ErrorMessage);

            // An invalid licence is still kept; only Status.Valid records the failure.
            License = new License(model);
            // An expiry on or before today's local date counts as expired, so a licence ending
            // today is already expired.
            Status = new LicenseStatus(true, result.IsValid, License.Expiry <= DateTime.Today, License.Demonstration);
        }

        public bool TryGetModule(string name, out Module module)
        {
            // Checking Valid first also keeps the null License from being read before any load.
            // Names match case-sensitively and the first match wins.
            module = Status.Valid ? License.LicensedModules.FirstOrDefault(m => m.Name == name) : null;
            return module != null;
        }
    }
}
