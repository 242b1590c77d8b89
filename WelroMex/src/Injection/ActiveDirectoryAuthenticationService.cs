/*
 * Authenticates users against a directory over LDAP and lists its users and groups, building on a
 * base authentication service. GetAuthenticatedUser and ValidateUser defer to the base class first
 * and fall back to the directory only when the base gives no usable answer. Both fallbacks end in
 * TryGetUserByIdentity, which builds a ClaimsPrincipal from the directory entry: email, display
 * name, account name and one role claim per group. Credential checks and lookups go through the
 * facade, with a context built from the stored authentication settings and the decrypted binding
 * password. GetGroups and GetUsers instead bind with the application-wide settings in
 * Startup.AppSetting.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using WelroMex.Models;
using WelroMex.Models.Authentication;
using WelroMex.Models.Settings;
using WelroMex.New_Core.Interfaces.Types;
using NLog;

// ReSharper disable AssignNullToNotNullAttribute
namespace WelroMex.Injection
{
    /// <summary>
    /// Provides Users and Groups from Active Directory, and authentication checks.
    /// NB - Directory may be other than AD.
    /// </summary>
    public class ActiveDirectoryAuthenticationService : AuthenticationServiceBase
    {
        /// <summary>
        /// The logger instance for this class.
        /// </summary>
        protected override ILogger Logger { get; } = LogManager.GetCurrentClassLogger();
       
        /// <summary>
        /// Provides access to encrypt/ decrypt string data from the current settings
        /// </summary>
        private readonly IEncryptionHelper _encrHelper;

        /// <summary>
        /// Provides access to operations with PrincipalContext, UserPrincipal & GroupPrincipal
        /// so that I can unit test this service class.
        /// </summary>
        private readonly IActiveDirectoryFacade _facade;

        /// <summary>
        /// Provides a context for directory search parameters.
        /// </summary>
        private readonly Func<PrincipalContext> _contextFactory;

        /// <summary>
        /// Captured once in the constructor and never reassigned by this class, so
        /// CreateCurrentContext keeps using the settings given at construction.
        /// </summary>
        private AuthenticationSettings _authSettings;

        /// <summary>
        /// List as at current settings
        /// </summary>
        private readonly string[] _otherAdminUsernames;

        /// <summary>
        /// The null checks run in this order: encryption helper, facade, settings, then its
        /// AuthenticationSettings. The base constructor has already received settings before the
        /// null check here.
        /// </summary>
        public ActiveDirectoryAuthenticationService(SettingsModel settings, IEncryptionHelper encryptionHelper, IActiveDirectoryFacade facade) :base(settings, encryptionHelper)
        {
            _encrHelper = encryptionHelper ?? throw new ArgumentNullException(nameof(encryptionHelper), "Encryption helper required");

            _facade = facade ?? throw new ArgumentNullException(nameof(facade), "Active directory facade required");
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings), "Settings model required.");
            }
            _authSettings = settings.AuthenticationSettings ?? throw new ArgumentNullException(nameof(settings.AuthenticationSettings), "Settings should provide authentication settings");

            // OtherAdminUsers is a semicolon-separated list, so "admin1;admin2" gives two names;
            // missing general settings give an empty list.
            _otherAdminUsernames = settings.GeneralSettings?.OtherAdminUsers?.Split(';') ?? new string[0];
        }

        /// <summary>
        /// Serves both as the authentication type of the identities built here and as the marker
        /// that a principal was already produced by this service.
        /// </summary>
        public override string ServiceType => "http://ewa.prirator.com.au/security/authenticationTypes/activeDirectory";

        /// <inheritdoc />
        public override IPrincipal GetAuthenticatedUser(IPrincipal user)
        {
            Logger.Trace("Attempting to get authenticated user");

            Logger.Info("Test");
            // A principal from the base class is returned as is unless it is a WindowsPrincipal,
            // which still needs a directory lookup; a null or Windows result falls through.
            var principal = base.GetAuthenticatedUser(user);
            if (principal != null)
            {
                Logger.Trace("Got user from global authentication service implementation");
                if (!(principal is WindowsPrincipal))
                {
                    return principal;
                }
            }

            // Principals built by TryGetUserByIdentity carry ServiceType as their authentication
            // type, so they are passed back without another lookup.
            if (user.Identity.AuthenticationType == ServiceType)
            {
                Logger.Trace("Already have valid AD user principal");
                return user;
            }
            Logger.Trace("Testing authentication type: " + user.Identity.AuthenticationType);
            // Windows and NTLM identities must be WindowsPrincipal, while Forms and API identities
            // must be GenericPrincipal. Any other type, null included, throws a SecurityException.
            switch (user.Identity.AuthenticationType)
            {
                case "Windows":
                case "NTLM":
                    return ValidateWindowsUser(user);
                case "http://ewa.prirator.com.au/security/authenticationTypes/api":
                case "Forms":
                    return ValidateFormsUser(user);
                default:
                    Logger.Warn("Invalid identity type: " + (user.Identity.AuthenticationType ?? "(None)"));
                    throw new SecurityException("Authentication of type " + user.Identity.AuthenticationType + " is not supported by current authentication provider (" + GetType().FullName + ")");
            }
        }

        private IPrincipal ValidateWindowsUser(IPrincipal user)
        {
            if (!(user is WindowsPrincipal principal))
            {
                throw new SecurityException("Authenticated user is not a valid Windows User");
            }

            // The identity name is passed unchanged to the directory lookup; a name that is not
            // found raises a SecurityException instead of returning null.
            return TryGetUserByIdentity(principal.Identity.Name, out var newPrincipal) ? newPrincipal : throw new SecurityException("Could not find user in directory.");
        }

        private IPrincipal ValidateFormsUser(IPrincipal user)
        {
            if (!(user is GenericPrincipal principal))
            {
                throw new SecurityException("Authenticated user is not a valid Windows User");
            }

            return TryGetUserByIdentity(principal.Identity.Name, out var newPrincipal) ? newPrincipal : throw new SecurityException("Could not find user in directory.");
        }

        /// <inheritdoc />
        public override IEnumerable<GroupSummary> GetGroups()
        {
            // Binds with Startup.AppSetting rather than the settings given to the constructor, and
            // builds a new context on each call.
            var context = new PrincipalContext(ContextType.Domain, Startup.AppSetting.AuthenticationSettings.ServerAddress, Startup.AppSetting.AuthenticationSettings.BindingUsername, _encrHelper.Decrypt(Startup.AppSetting.AuthenticationSettings.BindingPassword));

            // The query filter is an empty GroupPrincipal, so FindAll returns every group
            // principal the context can see; the StructuralObjectClass test below then keeps only
            // entries whose class is group.
            var queryResult = new PrincipalSearcher(new GroupPrincipal(context)) { QueryFilter = new GroupPrincipal(context) }.FindAll();

            // The result is a lazy sequence, so the mapping to GroupSummary runs only when the
            // caller enumerates it.
            return queryResult.Where(g => g.StructuralObjectClass == "group").Cast<GroupPrincipal>().Select(g => new GroupSummary
            {
                Name = g.Name,
                ServiceType = "http://ewa.prirator.com.au/security/authenticationTypes/activeDirectory"
            });
        }

        /// <inheritdoc />
        public override IEnumerable<UserSummary> GetUsers(IUserSearchFilter filter)
        {
            try
            {
                // An empty or null term searches with a bare wildcard, matching any user up to the
                // size limit. Otherwise the escaped term is wrapped in wildcards, so "smi" becomes
                // "*smi*".
                var searchTerm = "*";
                if (!String.IsNullOrEmpty(filter.Term))
                {
                    searchTerm = "*" + EscapeLdapFilterValue(filter.Term) + "*";
                }

                // Search by partial match of cn, mail or sAMAccountName
                // Can also add additional criteria to filter by user account type etc
                using (var directoryEntry = new DirectoryEntry("LDAP://" + Startup.AppSetting.AuthenticationSettings.ServerAddress, Startup.AppSetting.AuthenticationSettings.BindingUsername, _encrHelper.Decrypt(Startup.AppSetting.AuthenticationSettings.BindingPassword)))
                using (var search = new DirectorySearcher(directoryEntry)
                {
                    SizeLimit = 25,
                    Filter = "(&(objectCategory=person)(objectClass=user)(!userAccountControl:1.2.840.113556.1.4.803:=2)(|(cn=" + searchTerm + ")(mail=" + searchTerm + ")(sAMAccountName=" + searchTerm + ")))"
                })
                {
                // Only these three attributes are loaded for each hit, and they are the only ones
                // read below.
                search.PropertiesToLoad.AddRange(new[] { "cn", "mail", "sAMAccountName" });
                // Make sure mail exists as well in the filter 
                using (var results = search.FindAll())
                {
                // ToArray copies the results before the SearchResultCollection is disposed. Hits
                // without mail are dropped after the 25-entry limit is applied, so fewer than 25
                // may come back even when more users match.
                return results.Cast<SearchResult>().Where(r => r.Properties.Contains("mail")).ToArray()
                   .Select(r => new UserSearchResult
                   {
                       Email = r.Properties.Contains("mail") ? r.Properties["mail"]?[0]?.ToString() : null,
                       DisplayName = r.Properties["cn"]?[0]?.ToString(),
                       UserName = r.Properties["sAMAccountName"]?[0]?.ToString()
                   }).Select(u => new UserSummary
                   {
                       DisplayName = u.DisplayName,
                       Email = u.Email,
                       Id = u.UserName,
                       ServiceType = "http://ewa.prirator.com.au/security/authenticationTypes/activeDirectory"
                   }).ToArray();
                }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Escapes the characters that carry meaning in an LDAP search filter value.
        /// </summary>
        /// <param name="value"> The raw value. </param>
        /// <returns> The value, safe to place inside a filter. </returns>
        private static string EscapeLdapFilterValue(string value)
        {
            // Each special character becomes a backslash and two hex digits, so "a(b*)" becomes
            // "a\28b\2a\29". A term therefore cannot add clauses or wildcards to the filter.
            var builder = new StringBuilder();
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\':
                        builder.Append(@"\5c");
                        break;
                    case '*':
                        builder.Append(@"\2a");
                        break;
                    case '(':
                        builder.Append(@"\28");
                        break;
                    case ')':
                        builder.Append(@"\29");
                        break;
                    case '\0':
                        builder.Append(@"\00");
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Validates a windows user against the directory credentials, and extracts information about the user principal if
        /// the credentials are valid.
        /// </summary>
        /// <param name="username"> User principal name, email format. Active directory credentials.</param>
        /// <param name="password"> Active directory password</param>
        /// <param name="user">The principal for this user, we populate this only if the login is successful.</param>
        /// <returns> true, if the user authenticated with provided credentials. </returns>
        public override bool ValidateUser(string username, string password, out IPrincipal user)
        {
            // The base class is checked first; when it accepts the credentials, its principal is
            // returned unchanged.
            if (base.ValidateUser(username, password, out user))
            {
                return true;
            }

            // Clears whatever the base call put into user before the directory attempt.
            user = null;

            // The identity lookup runs only after ValidateCredentials succeeds. Valid credentials
            // for an account that cannot be found give false with user left null.
            return CreateCurrentContext().ValidateCredentials(username, password) && TryGetUserByIdentity(username, out user);
        }

        private bool TryGetUserByIdentity(string username, out IPrincipal principal)
        {
            principal = null;
            var context = CreateCurrentContext();
            // Returns false rather than throwing when the facade finds no match.
            var userPrincipal = _facade.FindByIdentity(context, username);
            if (userPrincipal == null)
            {
                return false;
            }

            var entry = ((DirectoryEntry)userPrincipal.GetUnderlyingObject());

            // A missing mail or displayName becomes an empty-string claim, while the
            // name-identifier claim takes the sAMAccountName value as is.
            var claims = new List<Claim>
                             {
                                 new Claim(
                                     "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress",
                                     entry.Properties["mail"].Value?.ToString() ?? string.Empty),
                                 new Claim(
                                     ClaimTypes.Name,
                                     entry.Properties["displayName"].Value?.ToString() ?? string.Empty),
                                 new Claim(
                                     "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier",
                                     entry.Properties["sAMAccountName"].Value.ToString())
                             };

            // User may be member of multiple groups
            foreach (string dn in entry.Properties["memberOf"])
            {
                // Keeps only the first part of each group's distinguished name, so
                // "CN=Editors,OU=Groups,DC=example,DC=com" gives the role "Editors".
                var displayText = dn.Replace("CN=", string.Empty).Split(',').First();
                claims.Add(new Claim(ClaimTypes.Role, displayText));
            }

            // Support adding role claims to the super-administrator identified in general settings - add the admin role claim,
            // if we haven't otherwise given role claims.
            if (_otherAdminUsernames.Any(u => u == userPrincipal.SamAccountName) && claims.Where(claim => claim.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role").All(claim => claim.Value != "http://ewa.prirator.com.au/security/roles/administrator"))
            {
                // The account-name match is exact and case-sensitive. ClaimTypes.Role is the same
                // type URI tested above, so a group named with the administrator value already
                // present prevents a duplicate claim.
                claims.Add(new Claim(ClaimTypes.Role, "http://ewa.prirator.com.au/security/roles/administrator"));
            }

            // A non-empty authentication type makes the identity count as authenticated and lets
            // GetAuthenticatedUser recognise the principal on later calls.
            var identity = new ClaimsIdentity(claims, ServiceType);
            
            principal = new ClaimsPrincipal(identity);

            return true;
        }

        /// <summary>
        /// Each call builds a new context from the stored settings. Any failure, decryption
        /// included, is wrapped in an AuthenticationServiceException that keeps the original as its
        /// inner exception.
        /// </summary>
        private PrincipalContext CreateCurrentContext() 
        {
            try
            {
                return _facade.CreateContext(ContextType.Domain, _authSettings.ServerAddress, _authSettings.BindingUsername, _encrHelper.Decrypt(_authSettings.BindingPassword));
            }
            catch (Exception ex)
            {
                throw new AuthenticationServiceException("Failed to connect to authentication service.", ex);
            }
        }
    }
}
