using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using WelroMex.Models;
using WelroMex.New_Core.Interfaces.Types;

namespace WelroMex.Injection
{
    /// <inheritdoc />
    /// <summary>
    /// Implementation providing the no authentication.
    /// This class might be better handled with roles, or policies, and requiring certain functionality from a user.
    /// However, for reducing friction to the user getting off the ground, and making the system usable, this page will
    /// bypass the login page where enabled.
    /// </summary>
    internal class NullAuthenticationService : IAuthenticationService
    {
        private readonly SettingsModel _settings;
        private readonly IEncryptionHelper _encryptionHelper;

        public NullAuthenticationService(SettingsModel settings, IEncryptionHelper encryptionHelper)
        {
            _settings = settings;
            _encryptionHelper = encryptionHelper;
        }

        /// <inheritdoc />
        public string ServiceType => "http://ewa.prirator.com.au/security/authenticationTypes/none";

        /// <inheritdoc />
        public IPrincipal GetAuthenticatedUser(IPrincipal user)
        {
            // Try restore admin user in settings
            if (user.Identity.AuthenticationType == "Forms" && user.Identity.Name == "admin")
            {
                // Forms or global logins named "admin" map back to the global admin; the password
                // is checked only in ValidateUser.
                return new GlobalAdmin();
            }

            if (user.Identity.AuthenticationType == "global" && user.Identity.Name == "admin") {
                return new GlobalAdmin();
            }

            // Windows NTLM principals pass through unchanged, and every other identity becomes
            // anonymous. user and its Identity must be non-null.
            if (user.Identity.AuthenticationType == "NTLM")
            {
                return user;
            }
            return new AnonymousUser();
        }

        /// <summary>
        /// With no provider there are no groups or users, so both lookups return empty sequences.
        /// </summary>
        public IEnumerable<GroupSummary> GetGroups()
        {
            return Enumerable.Empty<GroupSummary>();
        }

        public IEnumerable<UserSummary> GetUsers(IUserSearchFilter filter)
        {
            return Enumerable.Empty<UserSummary>();
        }

        /// <inheritdoc />
        public bool ValidateUser(string username, string password, out IPrincipal user)
        {
            // Only the admin account can log in here; the stored admin password is decrypted and
            // compared by ordinal equality, so GeneralSettings must be set.
            if (username == "admin" && password == _encryptionHelper.Decrypt(_settings.GeneralSettings.AdminPassword))
            {
                user = new GlobalAdmin();
                return true;
            }

            // On failure the out value is always null.
            user = null;
            return false;
        }
    }
}
