using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Claims;
using System.Security.Principal;
using System.Web.Security;
using WelroMex.Models;
using WelroMex.Models.Settings;
using WelroMex.New_Core.Interfaces.Types;
using NLog;

// ReSharper disable AssignNullToNotNullAttribute
namespace WelroMex.Injection
{
    /// <summary>
    /// Provides a primitive identity service that relies on the default setup / admin login in config.
    /// </summary>
    public class LocalUserAuthenticationService : AuthenticationServiceBase
    {
        /// <summary>
        /// The logger instance for this class.
        /// </summary>
        protected override ILogger Logger { get; } = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used to check password match.
        /// </summary>
        private readonly IEncryptionHelper _encryptionHelper;

        /// <summary>
        /// Settings, which might have changed because this instance is per dependency. 
        /// </summary>
        private readonly List<LocalUser> _users;

        /// <summary>
        /// Registered groups for this implementation, evaluated at injection binding.
        /// </summary>
        private readonly List<LocalGroup> _groups;

        /// <summary>
        /// List as configured at injection binding.
        /// </summary>
        private readonly string[] _otherAdminUsers;

        /// <summary>
        /// Users and groups are taken once from the settings passed in; if LocalUsersSettings is
        /// null both lists stay null and lookups on them throw.
        /// </summary>
        public LocalUserAuthenticationService(SettingsModel settings, IEncryptionHelper encryptionHelper) : base(settings, encryptionHelper)
        {
            _encryptionHelper = encryptionHelper;
            _users = settings.LocalUsersSettings?.Users;
            _groups = settings.LocalUsersSettings?.Groups;
            // Other admins come as a semicolon-separated list, so "a;b" gives two names; a missing
            // setting gives an empty array.
            _otherAdminUsers = settings.GeneralSettings?.OtherAdminUsers?.Split(';') ?? new string[0];
        }

        /// <inheritdoc />
        public override IPrincipal GetAuthenticatedUser(IPrincipal user)
        {
            // The base service gets the first chance, and any principal it returns is used instead
            // of the local checks.
            var principal = base.GetAuthenticatedUser(user);
            if (principal != null)
            {
                return principal;
            }

            // Unauthenticated callers throw rather than receiving an anonymous principal.
            if (user?.Identity?.IsAuthenticated != true)
            {
                throw new SecurityException("User is not properly authenticated.");
            }

            // A principal already built by this service is returned unchanged.
            if (user.Identity.AuthenticationType == "http://ewa.prirator.com.au/security/authenticationTypes/local")
            {
                return user;
            }

            if (user.Identity.AuthenticationType == "http://ewa.prirator.com.au/security/authenticationTypes/api")
            {
                // API identities are looked up by name and rebuilt as local principals.
                return GetAuthenticatedUser(GetUser(user.Identity.Name) ?? throw new SecurityException("User could not be found"));
            }

            if (user.Identity.AuthenticationType != "Forms")
            {
                throw new SecurityException("Authentication of type " + user.Identity.AuthenticationType + " is not supported by current authentication provider (" + GetType().FullName + ")");
            }

            if (!(user.Identity is FormsIdentity forms))
            {
                throw new SecurityException("Current identity is not a valid FormsIdentity");
            }

            var name = forms.Name;

            var localUser = GetUser(name);

            // Forms logins map to the configured user of the same name; an unknown name throws
            // instead of returning null.
            return GetAuthenticatedUser(localUser ?? throw new SecurityException("User could not be found"));
        }

        private LocalUser GetUser(string identity)
        {
            // SingleOrDefault throws if two users share a name, so user names must be unique;
            // matching is case-sensitive.
            return _users.SingleOrDefault(u => u.UserName == identity);
        }

        public override IEnumerable<GroupSummary> GetGroups()
        {
            return _groups.Select(g => new GroupSummary
            {
                Name = g.Name,
                ServiceType = "http://ewa.prirator.com.au/security/authenticationTypes/local"
            });
        }

        public override IEnumerable<UserSummary> GetUsers(IUserSearchFilter filter)
        {
            // Reads users from the global app settings, not the captured list. An empty term
            // matches everyone; otherwise a case-sensitive substring of the name or email matches.
            return Startup.AppSetting.LocalUsersSettings.Users.Where(u => string.IsNullOrEmpty(filter.Term) || u.UserName.Contains(filter.Term) || (u.EmailAddress != null && u.EmailAddress.Contains(filter.Term))).Select(u => new UserSummary
            {
                DisplayName = u.UserName,
                Email = u.EmailAddress,
                Id = u.UserName,
                ServiceType = "http://ewa.prirator.com.au/security/authenticationTypes/local"
            });
        }

        public override string ServiceType => "http://ewa.prirator.com.au/security/authenticationTypes/local";
        public override bool ValidateUser(string username, string password, out IPrincipal principal)
        {
            principal = null;

            // If the base service accepts the credentials, its principal is used.
            if (base.ValidateUser(username, password, out principal))
            {
                return true;
            }

            var user = _users.SingleOrDefault(u => u.UserName == username);
            if (user == null)
            {
                // Could not validate, defer or refer to next authentication manager.
                return false;
            }

            // The stored password is decrypted and compared with the plain input by ordinal
            // equality.
            if (_encryptionHelper.Decrypt(user.Password) != password)
            {
                // Invalid password
                return false;
            }

            principal = GetAuthenticatedUser(user);
            return true;
        }

        /// <summary>
        /// Takes the user profile from a user and gets the principal from it. We need to do this here because this is the service responsible at this time for 
        /// creating principals for users.
        /// </summary>
        /// <param name="user"> The system user profile. </param>
        /// <returns> A principal to be used by AuthenticationManagers in Membership etc. </returns>
        private IPrincipal GetAuthenticatedUser(LocalUser user)
        {
            // Name and NameIdentifier both carry the user name; a missing email becomes an empty
            // value because Claim rejects a null value.
            var claims = new List<Claim>{
                new Claim(ClaimTypes.Name, user.UserName),
                new Claim(ClaimTypes.NameIdentifier, user.UserName),
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress", user.EmailAddress ?? string.Empty)
            };

            // Each group listing the user adds a role claim with the group's name, matched exactly
            // and case-sensitively.
            claims.AddRange(_groups.Where(g => g.Members.Any(m => m == user.UserName)).Select(g => new Claim(ClaimTypes.Role, g.Name)));

            // Users in the other-admin list get the administrator role only if no group already
            // granted it, so the claim is never duplicated.
            if (_otherAdminUsers.Any(u => u == user.UserName) && claims.Where(c => c.Type == ClaimTypes.Role).All(c => c.Value != "http://ewa.prirator.com.au/security/roles/administrator"))
            {
                claims.Add(new Claim(ClaimTypes.Role, "http://ewa.prirator.com.au/security/roles/administrator"));
            }

            // The non-empty authentication type makes IsAuthenticated true and lets later requests
            // be returned unchanged by the local-type check.
            return new ClaimsPrincipal(new ClaimsIdentity(claims, "http://ewa.prirator.com.au/security/authenticationTypes/local"));
        }
    }
}
