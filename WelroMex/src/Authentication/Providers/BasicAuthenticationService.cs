/*
 * Provider used when no external directory is configured. It knows only the built-in administrator
 * and lists no users or groups. Principals are mapped by authentication type: Forms or "global"
 * identities named admin become the GlobalAdmin principal, and NTLM identities are wrapped in a
 * claims principal. A principal already carrying this service's type passes through, and anything
 * else becomes an anonymous user. Settings come from an injected SettingsModel, not from the
 * cached settings manager.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Claims;
using System.Security.Principal;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Encryption;
using PriraTor.WebApps.Administration.Infrastructure.Models;

namespace WelroMex.Authentication.Providers
{
    internal class BasicAuthenticationService : IAuthenticationService
    {
        private readonly SettingsModel _settings;
        private readonly IEncryptionHelper _encryptionHelper;

        public BasicAuthenticationService(SettingsModel settings, IEncryptionHelper encryptionHelper)
        {
            _settings = settings;
            _encryptionHelper = encryptionHelper;
        }

        public string ServiceType => "http://ewa.prirator.com.au/security/authenticationTypes/none";

        public ClaimsPrincipal MapAuthenticatedUser(IPrincipal user)
        {
            switch (user.Identity.AuthenticationType)
            {
                case "Forms" when (user.Identity.Name == "admin"):
                    return GlobalAdmin.Create(ServiceType);

                case "global" when (user.Identity.Name == "admin"):
                    return GlobalAdmin.Create(ServiceType);

                case "NTLM":
                    return new ClaimsPrincipal((user as WindowsPrincipal)?.Identity);

                // The label equals ServiceType, so an administrator principal this service issued
                // through GlobalAdmin.Create maps back to itself unchanged.
                case "http://ewa.prirator.com.au/security/authenticationTypes/none" when user is ClaimsPrincipal claims:
                    return claims;

                default:
                    return AnonymousUser.Create();
            }
        }

        public IEnumerable<GroupSummary> GetGroups()
        {
            return Array.Empty<GroupSummary>();
        }

        public IEnumerable<UserSummary> GetUsers(IUserSearchFilter filter)
        {
            return Array.Empty<UserSummary>();
        }

        public bool TryValidateUser(string username, string password, out ClaimsPrincipal user)
        {
            // Compares the password with the decrypted admin password from the injected settings.
            // Any other username fails without decrypting, because && short-circuits.
            if (username == "admin" && password == _encryptionHelper.Decrypt(_settings.GeneralSettings.AdminPassword))
            {
                user = GlobalAdmin.Create(ServiceType);
                return true;
            }

            user = null;
            return false;
        }

        public bool TestAuthenticationSettings(AuthenticationSettings.AuthenticationProviders authenticationType,
            string server, string username, string password)
        {
            // Always throws, so settings cannot be tested through this provider.
            throw new InvalidOperationException("Testing of basic authentication not supported");
        }
    }
}
