/*
 * Authenticates users against the local users and groups held in cached settings and turns them
 * into claims principals. TryValidateUser first defers to the base class. It then matches the
 * username case-insensitively and compares the decrypted stored password with the supplied one.
 * MapAuthenticatedUser rebuilds a principal for an already signed-in Forms or API key identity and
 * handles the global admin separately. Both paths end in getAuthenticatedUser, which adds a role
 * claim for each group that lists the user, plus the administrator role for names in the admin
 * users setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.Extensions.Configuration;
using WelroMex.Administration;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Encryption;
using Quartz.Util;
using Serilog;

namespace WelroMex.Authentication.Providers
{

       public class LocalUserAuthenticationService : AuthenticationServiceBase
        {
                /// <summary>
                /// Only an identity with exactly this name is mapped to the global admin principal,
                /// and only while an admin password is set.
                /// </summary>
                private const string GlobalAdminUsername = "admin";
                private readonly IEncryptionHelper _encryptionHelper;
                protected override ILogger Logger { get; } = Log.ForContext<LocalUserAuthenticationService>();

                public LocalUserAuthenticationService(SettingsManager settingsManager, IEncryptionHelper encryptionHelper) : base(settingsManager, encryptionHelper)
                {
                        _encryptionHelper = encryptionHelper;
                }

                private IEnumerable<string> getAdminUsers()
                {
                        // The setting is a semicolon-separated list, so "a;b" gives two names.
                        // When either settings level is null, an empty list is returned.
                        return SettingsManager.Cached.GeneralSettings?.OtherAdminUsers?.Split(';') ?? new string[0];
                }

                private IEnumerable<LocalGroup> getGroups()
                {
                        // Null when the local users settings section is missing.
                        return SettingsManager.Cached.LocalUsersSettings?.Groups;
                }

                private IEnumerable<LocalUser> getUsers()
                {
                        return SettingsManager.Cached.LocalUsersSettings?.Users;
                }

                /// <summary>
                /// Checks run in this order: a principal that is not a claims principal throws;
                /// unauthenticated or already-local principals pass through unchanged; only Forms
                /// or API key identities go on to be mapped.
                /// </summary>
                public override ClaimsPrincipal MapAuthenticatedUser(IPrincipal user)
                {
                        var claimsPrincipal = user as ClaimsPrincipal;
                        if (claimsPrincipal == null)
                                throw new InvalidOperationException("Authentication requires a claim principal to continue");

                        if (!claimsPrincipal.Identity.IsAuthenticated)
                                return claimsPrincipal;

                        if (claimsPrincipal.Identity.AuthenticationType == ServiceType)
                                return claimsPrincipal;

                        // Any authentication type other than Forms or API key throws a
                        // SecurityException naming that type and this provider.
                        if (claimsPrincipal.Identity.AuthenticationType != "Forms" && claimsPrincipal.Identity.AuthenticationType != Constants.ClaimTypes.AuthenticationTypes.ApiKey)
                        {
                                throw new SecurityException("Authentication of type " + user.Identity.AuthenticationType + " is not supported by current authentication provider (" + GetType().FullName + ")");
                        }
                        // Mono's FormsIdentity is no ClaimsIdentity: its name and type are taken over.
                        var identity = user.Identity as ClaimsIdentity ?? new ClaimsIdentity(user.Identity);
                        if (identity == null)
                        {
                                throw new SecurityException("Current username is not a valid FormsIdentity");
                        }

                        ClaimsPrincipal principal;
                        // The global admin is checked before the local user list, so it needs no
                        // entry there.
                        if (checkGlobalAdmin(identity, out principal))
                        {
                                return new ClaimsPrincipal(principal);
                        }

                        var username = identity.Name;

                        var localUser = getUser(username);

                        // An authenticated name with no matching local user is rejected rather
                        // than passed through.
                        if (localUser == null)
                        {
                                throw new SecurityException("User could not be found");
                        }

                        return getAuthenticatedUser(localUser);
                }

                private bool checkGlobalAdmin(IIdentity identity, out ClaimsPrincipal principal)
                {
                        principal = null;
                        if (!identity.IsAuthenticated)
                        {
                                return false;
                        }

                        if (SettingsManager.Cached.GeneralSettings.AdminPassword == null)
                                return false;

                        if (identity.Name != GlobalAdminUsername)
                        {
                                return false;
                        }

                        principal = GlobalAdmin.Create(ServiceType);

                        return true;
                }

                private LocalUser getUser(string username)
                {
                        // The match is exact and case-sensitive. SingleOrDefault throws if two
                        // users share the name.
                        return getUsers().SingleOrDefault(u => u.UserName == username);
                }

                public override IEnumerable<GroupSummary> GetGroups()
                {
                        // Every group is reported with the local-user service type.
                        return getGroups().Select(g => new GroupSummary
                        {
                                Name = g.Name,
                                ServiceType = Constants.ClaimTypes.AuthenticationTypes.LocalUser,
                        });
                }

                public override IEnumerable<UserSummary> GetUsers(IUserSearchFilter filter)
                {
                        // At most 50 matches are returned. Because the filter is a lazy iterator,
                        // scanning stops after the 50th match.
                        return getFiltererdUsers(filter).Take(50);
                }

                /// <summary>
                /// A user is kept only if it passes every non-blank filter field. Id and Name are
                /// case-sensitive substring tests on the username, and a user with a null username
                /// passes them. Email needs an exact match. Term matches a substring of either the
                /// email or the username. Role needs membership in a group whose name contains the
                /// role text.
                /// </summary>
                private IEnumerable<UserSummary> getFiltererdUsers(IUserSearchFilter filter)
                {
                        var authenticatedUsers = SettingsManager.Cached.LocalUsersSettings.Users;
                        foreach (var user in authenticatedUsers)
                        {
                                if (!filter.Id.IsNullOrWhiteSpace() && user.UserName != null && !user.UserName.Contains(filter.Id))
                                {
                                        continue;
                                }

                                if (!filter.Name.IsNullOrWhiteSpace() && user.UserName != null && !user.UserName.Contains(filter.Name))
                                {
                                        continue;
                                }

                                if (!filter.Email.IsNullOrWhiteSpace() && user.EmailAddress != filter.Email)
                                {
                                        continue;
                                }

                                if (!filter.Term.IsNullOrWhiteSpace() && (!((user.EmailAddress != null && user.EmailAddress.Contains(filter.Term)) || (user.UserName != null && user.UserName.Contains(filter.Term)))))
                                {
                                        continue;
                                }

                                if (!filter.Role.IsNullOrWhiteSpace())
                                {
                                        // For example, Role "Admin" matches groups "Admins" and
                                        // "SiteAdmin", and the user passes if either group lists
                                        // the username among its members.
                                        var anyGroups = getGroups().Where(n => n.Name.Contains(filter.Role)).Any(g => user.UserName != null && g.Members.Contains(user.UserName));
                                        if (!anyGroups)
                                                continue;
                                }

                                yield return createUser(user);
                        }
                }

                private static UserSummary createUser(LocalUser u)
                {
                        // The username serves as both the display name and the id.
                        return new UserSummary
                        {
                                DisplayName = u.UserName,
                                Email = u.EmailAddress,
                                Id = u.UserName,
                                ServiceType = Constants.ClaimTypes.AuthenticationTypes.LocalUser,
                        };
                }


            public override string ServiceType => Constants.ClaimTypes.AuthenticationTypes.LocalUser;

            public override bool TryValidateUser(string username, string password, out ClaimsPrincipal principal)
                {
                        principal = null;

                        // The base implementation is tried first. If it returns true, the local
                        // list is not consulted.
                        if (base.TryValidateUser(username, password, out principal)) return true;

                        // The lookup ignores case, so "Admin" finds a user stored as "admin".
                        var users = getUsers().Where(u => String.Equals(u.UserName, username, StringComparison.InvariantCultureIgnoreCase)).ToList();
                        
                        LocalUser user = null;
                        // When several users differ only by case, only the one with the exact
                        // spelling can log in. If none matches exactly, the login fails.
                        if (users.Count > 1)
                        {
                                user = users.FirstOrDefault(u => u.UserName == username);
                                if (user == null)
                                {
                                        return false;
                                }
                        }
                        else
                        {
                                if (!users.Any())
                                {
                                        Logger.Debug("Username {username} not found. Login unsuccessful");
                                        return false;
                                }
                                user = users.First();
                        }

                        // The stored password is decrypted and compared with the supplied one
                        // using ordinal string equality.
                        if (_encryptionHelper.Decrypt(user.Password) != password)
                        {
                                Logger.Debug("Username {username} password not matched. Login unsuccessful");
                                return false;
                        }

                        principal = getAuthenticatedUser(user);
                        Logger.Debug("Username {username} successfully logged in. Returning user to caller", username);
                        return true;
                }

                private ClaimsPrincipal getAuthenticatedUser(LocalUser user)
                {
                        var authenticatedUser = new List<Claim>
                        {
                                new Claim(Constants.ClaimTypes.Username, user.UserName),
                                new Claim(Constants.ClaimTypes.NameIdentifier, user.UserName),
                                new Claim(Constants.ClaimTypes.Email, user.EmailAddress ?? string.Empty)
                        };

                        // Adds one role claim per group that lists the user by exact name. For
                        // example, membership in groups Editors and Viewers yields two role
                        // claims.
                        authenticatedUser.AddRange(getGroups().Where(g => g.Members.Any(m => m == user.UserName)).Select(g => new Claim(Constants.ClaimTypes.Role, g.Name)));

                        if (getAdminUsers().Any(u=>u == user.UserName))
                        {
                                // The administrator role is added only if no group supplied it
                                // already, so the claim is never duplicated.
                                if (authenticatedUser.Where(c => c.Type == Constants.ClaimTypes.Role).All(c => c.Value != Constants.ClaimTypes.Roles.Administrator))
                                {
                                        authenticatedUser.Add(new Claim(Constants.ClaimTypes.Role, Constants.ClaimTypes.Roles.Administrator));
                                }
                        }


                        // Setting the name and role claim types makes Identity.Name read the
                        // NameIdentifier claim and makes IsInRole check the Role claims.
                        return new ClaimsPrincipal(new ClaimsIdentity(authenticatedUser, Constants.ClaimTypes.AuthenticationTypes.LocalUser, Constants.ClaimTypes.NameIdentifier, Constants.ClaimTypes.Role));
                }
        }
}
