/*
 * Shared base for the authentication providers. It holds the settings manager and encryption
 * helper and supplies a default TryValidateUser that accepts only the built-in administrator. That
 * check passes only when the username is exactly "admin", an admin password is stored in the
 * cached general settings, and the given password equals the decrypted stored value. The resulting
 * principal comes from GlobalAdmin.Create and carries the subclass's ServiceType. Subclasses
 * supply the logger, the service type, user mapping and the user and group listings.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Principal;
using PriraTor.WebApps.Authentication;
using WelroMex.Administration;
using Serilog;
using PriraTor.WebApps.Encryption;

namespace WelroMex.Authentication
{
    public abstract class AuthenticationServiceBase : IAuthenticationService
    {
        protected abstract ILogger Logger { get; }
        protected readonly SettingsManager SettingsManager;
        private readonly IEncryptionHelper _encryptionHelper;
        public abstract string ServiceType { get; }
        public abstract ClaimsPrincipal MapAuthenticatedUser(IPrincipal user);
        public abstract IEnumerable<GroupSummary> GetGroups();
        public abstract IEnumerable<UserSummary> GetUsers(IUserSearchFilter filter);
        private const string AdminUsername = "admin";

        protected AuthenticationServiceBase(SettingsManager settingsManager, IEncryptionHelper encryptionHelper)
        {
            SettingsManager = settingsManager;
            _encryptionHelper = encryptionHelper;
        }

        public virtual bool TryValidateUser(string username, string password, out ClaimsPrincipal user)
        {
            return TryValidateAdministrator(username, password, out user);
        }

        private bool TryValidateAdministrator(string username, string password, out ClaimsPrincipal user)
        {
            user = null;
            if (username != AdminUsername)
            {
                Logger.Debug("Username not admin");
                return false;
            }

            // An empty stored password turns the admin login off completely, so no entered
            // password, blank or not, can match it.
            if (string.IsNullOrEmpty(SettingsManager.Cached.GeneralSettings.AdminPassword))
            {
                Logger.Debug("Administrator password not set");
                return false;
            }

            if (password != _encryptionHelper.Decrypt(SettingsManager.Cached.GeneralSettings.AdminPassword))
            {
                Logger.Debug("Admin password not matched");
                return false;
            }

            Logger.Debug("Admin login successful. Returning admin user");
            user = GlobalAdmin.Create(ServiceType);
            return true;
        }
    }
}
