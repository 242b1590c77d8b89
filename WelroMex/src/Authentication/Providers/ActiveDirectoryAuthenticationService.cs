/*
 * Authenticates against Active Directory through the facade. Each operation builds a domain
 * PrincipalContext from the server, binding account, decrypted binding password and base OU. User
 * lookups turn the directory entry into a claims principal with email, display name, account name
 * and one role claim per group. Credential checks try the built-in administrator first and then
 * the directory. MapAuthenticatedUser routes incoming principals by authentication type and
 * re-maps Forms, API-key and Windows logins to directory users. GetUsers builds a raw LDAP filter
 * for DirectorySearcher, and accounts listed in OtherAdminUsers also get the administrator role.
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
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Util;
using WelroMex.Administration;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using Serilog;
using WelroMex.Models.Authentication;
using PriraTor.WebApps.Encryption;
using Quartz.Util;

namespace WelroMex.Authentication.Providers
{
    public class ActiveDirectoryAuthenticationService : AuthenticationServiceBase
    {
        protected override ILogger Logger { get; } =
            Log.ForContext<ActiveDirectoryAuthenticationService>();
        private readonly IEncryptionHelper _encryption;
        private readonly ILogger _logger = Log.ForContext<ActiveDirectoryAuthenticationService>();
        private readonly IActiveDirectoryFacade _facade;
        private readonly SettingsManager _settingsManager;
        public string[] OtherAdminUsernames { get; }

        public ActiveDirectoryAuthenticationService(SettingsManager settingsManager, IEncryptionHelper encryptionHelper, IActiveDirectoryFacade facade)
        :base(settingsManager, encryptionHelper)
        {
            _encryption = encryptionHelper ?? throw new ArgumentNullException(nameof(encryptionHelper), "Encryption helper required");
            _facade = facade ?? throw new ArgumentNullException(nameof(facade), "Active directory facade required");
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager), "Settings model required.");
            // Read once at construction, so a later settings change is not seen by this instance.
            // Entries are split on semicolons, e.g. "a;b" gives two names, and the list is empty
            // when the setting or the general settings are missing.
            OtherAdminUsernames = settingsManager.Cached.GeneralSettings?.OtherAdminUsers?.Split(';') ?? new string[0];
        }
        /// <summary>
        /// Principals this service issues carry this value as their authentication type, which the
        /// first case in MapAuthenticatedUser recognises and passes through.
        /// </summary>
        public override string ServiceType => "http://ewa.prirator.com.au/security/authenticationTypes/activeDirectory";



        /// <summary>
        /// Maps a .NET Framework Identity object to the appropriate claims based identity.
        /// </summary>
        /// <param name="user">The authenticated generic identity.</param>
        /// <returns>The current logged in user.</returns>
        /// <exception cref="InvalidOperationException">The provided identity is unable to be mapped to a current user</exception>
        public override ClaimsPrincipal MapAuthenticatedUser(IPrincipal user)
        {
            // WindowsPrincipal derives from ClaimsPrincipal, so Windows logins pass this check as
            // well as claims-based ones.
            var principal = user as ClaimsPrincipal;
            if (principal is null)
            {
                throw new InvalidOperationException("Unable to map provided principal");
            }

            Logger.Debug("Attempting to get authenticated user {username}", principal.Identity.Name);
            Logger.Debug("Testing authentication type: " + user.Identity.AuthenticationType);

            // The context is created before any case is chosen, so a failure in createContext
            // surfaces as AuthenticationServiceException even for the pass-through cases.
            var context = createContext(_settingsManager.Cached.AuthenticationSettings);
            
            // Cases are tried in order. A principal already issued by this service, or one that is
            // not authenticated, is returned as is. Forms and API-key logins are looked up again
            // by name. A Windows principal is replaced by its directory user when one is found and
            // is otherwise returned unchanged.
            switch (principal)
            {
                case ClaimsPrincipal _ when principal.Identity.AuthenticationType == ServiceType:
                    return principal;

                case ClaimsPrincipal _ when !principal.Identity.IsAuthenticated:
                    return principal;

                case ClaimsPrincipal _ when user.Identity.AuthenticationType == "Forms" || user.Identity.AuthenticationType == Constants.ClaimTypes.AuthenticationTypes.ApiKey:
                    return ValidateFormsUser(context, principal);

                // The full Windows name is passed to FindByIdentity unchanged.
                case WindowsPrincipal windows when tryGetUserByIdentity(context, windows.Identity.Name, out var mapped):
                    return mapped;

                case WindowsPrincipal windows:
                   return windows;

                default:
                    // Reached only by an authenticated principal that is not a WindowsPrincipal
                    // and whose type is neither this service's, Forms nor API key.
                    Logger.Warning("Invalid identity type: {authenticationType}", user.Identity.AuthenticationType ?? "(None)");
                    throw new SecurityException("Authentication of type " + user.Identity.AuthenticationType + " is not supported by current authentication provider (" + GetType().FullName + ")");
            }
        }

        private ClaimsPrincipal ValidateFormsUser(PrincipalContext context, ClaimsPrincipal user)
        {
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // Mono's FormsIdentity is no ClaimsIdentity: its name and type are taken over.
            var identity = user.Identity as ClaimsIdentity ?? new ClaimsIdentity(user.Identity);
            if (identity is null) throw new InvalidOperationException("Identity is not a valid form type");

            //Custom check outside of users
            if (!string.IsNullOrEmpty(SettingsManager.Cached.GeneralSettings.AdminPassword))
            {
                // The name claim is checked for "admin" only when an admin password is configured;
                // a match returns the global administrator without any directory lookup.
                if (identity.FindFirst(id => id.Type == identity.NameClaimType)?.Value == "admin")
                {
                    return GlobalAdmin.Create(ServiceType);
                }
            }

            // When the directory has no such user, the incoming principal is returned instead of
            // being rejected.
            return tryGetUserByIdentity(context, identity.Name, out var mapped) && mapped != null
                ? mapped
                : user;
        }

        public override IEnumerable<GroupSummary> GetGroups()
        {
            var settings = _settingsManager.Cached.AuthenticationSettings;

            var context = createContext(settings.ServerAddress, settings.BindingUsername, _encryption.Decrypt(settings.BindingPassword), settings.BaseOU);

            // Both the searcher's principal and its QueryFilter are an empty GroupPrincipal, so
            // every group under the context's container matches.
            var search = new PrincipalSearcher(new GroupPrincipal(context))
            {
                QueryFilter = new GroupPrincipal(context)
            };
            var groups = search.FindAll();

            // Only entries whose structural class is "group" are kept before the cast. The result
            // is lazy, so filtering and projection run when the caller enumerates.
            return groups
                .Where(g => g.StructuralObjectClass == "group")
                .Cast<GroupPrincipal>()
                .Select(g => new GroupSummary
                {
                    Name = g.Name,
                    ServiceType = ServiceType
                });
        }


        /// <summary>
        /// Searches and returns collection of users based on filter criteria provided.
        /// </summary>
        public override IEnumerable<UserSummary> GetUsers(IUserSearchFilter filter)
        {
            _logger.Debug("Searching for users with filter {@filter}", filter);

            //return list with match based on provided filter
            var search = filter.Term.IsNullOrWhiteSpace() ? "*" : $"*{ escapeLdapFilterValue(filter.Term) }*";

            // The base clause requires person user objects and leaves out entries that match the
            // negated userAccountControl bit test. It is left open so the field clauses can go in
            // before the closing parenthesis is added.
            var adSearchString = new StringBuilder("(&(objectCategory=person)(objectClass=user)(!(userAccountControl:1.2.840.113556.1.4.803:=2))");

            var wildCard = "";
            var otherwise = "";
            // Email, id and name each either add their own substring clause, ANDed with the rest,
            // or, when blank, add an attribute=search alternative to an OR group. Example with
            // Name "ann", Term "x" and the others blank: the base, then
            // (cn=*ann*)(|(mail=*x*)(sAMAccountName=*x*)), then ")".
            if (!filter.Email.IsNullOrWhitespace())
            {
                wildCard += $"(mail=*{escapeLdapFilterValue(filter.Email)}*)";
            }
            else
            {
                otherwise += $"(mail={search})";
               
            }
            if (!filter.Id.IsNullOrWhitespace())
            {
                wildCard += $"(sAMAccountName=*{escapeLdapFilterValue(filter.Id)}*)";
            }
            else
            {
                otherwise += $"(sAMAccountName={search})";
            }
            if (!filter.Name.IsNullOrWhitespace())
            {
                wildCard += $"(cn=*{escapeLdapFilterValue(filter.Name)}*)";
            }
            else
            {
                otherwise += $"(cn={search})";
            }
            if (!filter.Role.IsNullOrWhitespace())
            {
                // Role is matched exactly against memberOf, so it must be a full group
                // distinguished name. The escaping leaves its commas and equals signs intact.
                wildCard += $"(memberOf={escapeLdapFilterValue(filter.Role)})";
            }
            // When email, id and name are all set, otherwise stays empty and no OR group is added.
            // The last ")" closes the outer AND.
            adSearchString.Append(wildCard)
                          .Append(otherwise.IsNullOrWhitespace() ? string.Empty : $"(|{otherwise})")
                          .Append(")");


            var settings = SettingsManager.Cached.AuthenticationSettings;

            var searchQuery = adSearchString.ToString();

            var baseOu = settings.BaseOU.IsNullOrWhitespace() ? string.Empty : $"/{settings.BaseOU}";

            _logger.Debug("Final search query: {query}", searchQuery);
            var searcher = new DirectorySearcher(new DirectoryEntry($"LDAP://{settings.ServerAddress}{baseOu}",
                settings.BindingUsername,
                _encryption.Decrypt(settings.BindingPassword)))
            {
                SizeLimit = filter.Limit,
                Filter = searchQuery
            };
            // Only these four attributes are loaded, and they are the only ones read below.
            searcher.PropertiesToLoad.AddRange(new [] { "cn", "mail", "sAMAccountName", "memberOf" });
            
            var allResults = searcher.FindAll();
            _logger.Debug($"Search query returned {allResults.Count} results");

            // Entries without a mail attribute are dropped. ToArray reads them fully before the
            // result collection is disposed below.
            var results = allResults.Cast<SearchResult>().Where(r => r.Properties.Contains("mail")).ToArray();
            // The results are read, so the search's directory handles are released.
            allResults.Dispose();
            searcher.Dispose();
            searcher.SearchRoot.Dispose();
            _logger.Debug($"Found {results.Length} results with email addresses");

            var retList = results.Select<SearchResult, UserSearchResult>(r =>
            {
                var result = new UserSearchResult
                {
                    Email = r.Properties.Contains("mail") == true ? r.Properties["mail"]?[0]?.ToString() : null,
                    DisplayName = r.Properties["cn"]?[0]?.ToString(),
                    UserName = r.Properties["sAMAccountName"]?[0]?.ToString()
                };

                // Mono gives no collection for an attribute the entry lacks.
                int arraylen = r.Properties["memberOf"]?.Count ?? 0;

                var roleList = new List<String>();

                for(int i = 0; i < arraylen; ++i)
                {
                    string key = (string)r.Properties["memberOf"][i];

                    // Each memberOf value is a distinguished name. The text between the first "="
                    // and the first "," after index 0 is taken, e.g. "CN=Sales,OU=Groups,DC=x"
                    // gives begin 2 and end 8, so Substring(3, 5) is "Sales".
                    int begin = key.IndexOf("=", 1);

                    int end = key.IndexOf(",", 1);

                    // If no "=" follows the first character, the whole user maps to null rather
                    // than to a result with partial roles.
                    if (-1 == begin)
                    {
                        return null;
                    }
                                                                              
                    roleList.Add(key.Substring(begin + 1, end - begin - 1));

                }

                result.Roles = roleList;
                return result;

            });

            // Lazy projection: the directory query has already run, but the per-entry mapping and
            // role parsing run when the caller enumerates.
            return retList.Select(u => new UserSummary
            {
                DisplayName = u.DisplayName,
                Email = u.Email,
                Id = u.UserName,
                ServiceType = ServiceType,
                Roles = u.Roles.ToArray()
            });

        }

        /// <summary>
        /// Replaces backslash, asterisk, parentheses and NUL with a backslash and two hex digits,
        /// so input is matched literally in the LDAP filter. For example, "a*(b)" becomes
        /// "a\2a\28b\29", and null stays null.
        /// </summary>
        private static string escapeLdapFilterValue(string value)
        {
            if (value is null)
            {
                return null;
            }

            var escaped = new StringBuilder();
            foreach (var ch in value)
            {
                switch (ch)
                {
                    case '\\':
                        escaped.Append(@"\5c");
                        break;
                    case '*':
                        escaped.Append(@"\2a");
                        break;
                    case '(':
                        escaped.Append(@"\28");
                        break;
                    case ')':
                        escaped.Append(@"\29");
                        break;
                    case '\0':
                        escaped.Append(@"\00");
                        break;
                    default:
                        escaped.Append(ch);
                        break;
                }
            }

            return escaped.ToString();
        }

        /// <summary>
        /// Builds a context from the cached settings, then hands over to validateUserInternal,
        /// which still tries the built-in administrator first.
        /// </summary>
        public override bool TryValidateUser(string username, string password, out ClaimsPrincipal user)
        {
            var settings = _settingsManager.Cached.AuthenticationSettings;
            var context = createContext(
                settings.ServerAddress, 
                settings.BindingUsername, 
                _encryption.Decrypt(settings.BindingPassword), 
                settings.BaseOU);

            return validateUserInternal(context, username, password, out user);
        }

        private bool validateUserInternal(PrincipalContext context, string username, string password, out ClaimsPrincipal user)
        {
            //If from local manager
            if (base.TryValidateUser(username, password, out user))
            {
                return true;
            }

            user = null;
            // A successful bind is not enough on its own: the account must also be found through
            // FindByIdentity to produce a principal. && skips the lookup when the bind fails.
            return context.ValidateCredentials(username, password) && tryGetUserByIdentity(context, username, out user);
        }

        private bool tryGetUserByIdentity(PrincipalContext context, string username, out ClaimsPrincipal principal)
        {
            principal = null;

            // FindByIdentity returns null when no matching user exists in the context, which ends
            // the lookup as a failure.
            var user = _facade.FindByIdentity(context, username);
            
            if (user is null)
            {
                return false;
            }

            // Raw attributes are read from the underlying entry. sAMAccountName must be present,
            // while a missing displayName or mail becomes an empty claim.
            var underlyingObject = (DirectoryEntry)user.GetUnderlyingObject();

            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.Email, underlyingObject.Properties["mail"].Value?.ToString() ?? string.Empty),
                new Claim(ClaimTypes.Name, underlyingObject.Properties["displayName"].Value?.ToString() ?? string.Empty),
                new Claim(ClaimTypes.NameIdentifier, underlyingObject.Properties["sAMAccountName"].Value.ToString()),
            };

            // NameIdentifier is the name claim type, so identity.Name is the account name and not
            // the display name.
            var identity = new ClaimsIdentity(claims, ServiceType, ClaimTypes.NameIdentifier, ClaimTypes.Role);
            
            var groupsProperty = (PropertyValueCollection)underlyingObject.Properties["memberOf"];
            // Every "CN=" is removed from each memberOf value and the text up to the first comma
            // is kept, e.g. "CN=Sales,OU=Groups,DC=x" gives the role "Sales".
            foreach (string group in groupsProperty)
            {
                var subStrings = group.Replace("CN=", string.Empty).Split(',');
                var groupName = subStrings.First();
                identity.AddClaim(new Claim(ClaimTypes.Role, groupName));
            }

            //check other admin usernames
            if (OtherAdminUsernames.Any(u => u == identity.FindFirst(id => id.Type == identity.NameClaimType)?.Value))
            {
                if (!identity.HasClaim(c =>
                    c.Type == identity.RoleClaimType && c.Value == Constants.ClaimTypes.Roles.Administrator))
                {
                    identity.AddClaim(new Claim(ClaimTypes.Role, Constants.ClaimTypes.Roles.Administrator));
                }
            }

            principal = new ClaimsPrincipal(identity);
            return true;
        }

        /// <summary>
        /// All context creation goes through here. Any exception from the facade is wrapped in
        /// AuthenticationServiceException, and the base OU is passed through WhitespaceToNull.
        /// </summary>
        private PrincipalContext createContext(string server, string username, string password, string baseOu)
        {
            try
            {
                return _facade.CreateContext(ContextType.Domain, server, username, password, baseOu.WhitespaceToNull());
            }
            catch (Exception e)
            {
                throw new AuthenticationServiceException("Failed to connect to authentication service.", e);
            }
        }

        /// <summary>
        /// Overload that decrypts the stored binding password before connecting.
        /// </summary>
        private PrincipalContext createContext(AuthenticationSettings settings)
        {
            return createContext(settings.ServerAddress, settings.BindingUsername,
                _encryption.Decrypt(settings.BindingPassword), settings.BaseOU);
        }

        /// <summary>
        /// Tests candidate settings by connecting with them and then checking the binding account's
        /// own credentials through the same path as a login. The admin shortcut still applies:
        /// "admin" with the stored admin password succeeds without ValidateCredentials being
        /// called.
        /// </summary>
        public bool TestAuthenticationSettings(string server, string username, string password, string baseOu = null)
        {
            var context = createContext(server, username, password, baseOu);

            return validateUserInternal(context, username, password, out _);
        }
    }
}
