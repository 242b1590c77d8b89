/*
 * Immutable result of a licence check: whether a licence was found, passed validation, has expired
 * and is a demonstration licence.
 */
namespace PriraTor.WebApps.Licensing.Contracts
{
    public class LicenseStatus : ILicenseStatus
    {
        /// <summary>
        /// Shared all-false status reported before any licence is loaded.
        /// </summary>
        public static readonly LicenseStatus NotFound = new LicenseStatus(false, false, false, false);

        public LicenseStatus(bool found, bool valid, bool expired, bool demonstration)
        {
            Found = found;
            Valid = valid;
            Expired = expired;
            Demonstration = demonstration;
        }

        public bool Found { get; }

        public bool Valid { get; }

        public bool Expired { get; }

        public bool Demonstration { get; }
    }
}
