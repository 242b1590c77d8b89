/*
 * Bundles a license, its status object and message, and any error text for a license view.
 */
using PriraTor.WebApps.Licensing;

namespace WelroMex.Models
{
    public class LicenseDataModel
    {
        public License License { get; set; }

        public string Error { get; set; }

        public string StatusMessage { get; set; }

        public ILicenseStatus Status { get; set; }
    }
}
