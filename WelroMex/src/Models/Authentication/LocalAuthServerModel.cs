/*
 * Checks local user credentials and assigns roles from the settings manager's cached settings.
 * Authenticate finds the user by name ignoring case, decrypts the stored password and compares it
 * in fixed time. GetGroupsForUser grants the administrator role to "admin" or to names in a
 * semicolon-separated setting.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models;
using WelroMex.Models.Authentication;
using WelroMex.New_Core.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Web;

namespace WelroMex.Models.Authentication
{
    public class LocalAuthServerModel : AuthServerModel
    {
        private Administration.SettingsManager _settingsManager;

        public LocalAuthServerModel(Administration.SettingsManager settings)
        {
            _settingsManager = settings;
        }

        private static bool FixedTimeEquals(string a, string b)
        {
            // Two nulls count as equal; one null never matches.
            if (a == null || b == null)
                return a == b;

            // Seeding with the XOR of the lengths keeps a prefix from matching, and the loop never
            // stops early; "abc" against "abd" ends nonzero.
            int diff = a.Length ^ b.Length;
            for (int i = 0; i < a.Length && i < b.Length; i++)
                diff |= a[i] ^ b[i];

            return diff == 0;
        }

        private string[] getOtherAdminUsers()
        {
            // Null when the setting is unset; "bob;carol" yields two names.
            return _settingsManager.Cached.GeneralSettings.OtherAdminUsers?.Split(';');
        }

        public override ClaimsPrincipal Authenticate(string server, string username, string password)
        {
            username.ToLower();

            // Takes the first user whose name matches under current-culture case-insensitive
            // comparison.
            var user = _settingsManager.Cached.LocalUsersSettings.Users.FirstOrDefault(u => string.Equals(u.UserName, username, StringComparison.CurrentCultureIgnoreCase));

            if(user != null)
            {
                var legacy = new LegacyEncryptionHelper();

                if (FixedTimeEquals(legacy.Decrypt(user.Password), password))
                    return new ClaimsPrincipal();
            }

            return null;
        }

        public override IEnumerable<string> GetGroupsForUser(string username)
        {
            if (username == "admin")
                return new string[] { "http://ewa.prirator.com.au/security/roles/administrator" }.ToList();

            // This match is exact and case-sensitive.
            if ((getOtherAdminUsers() ?? new string[0]).Any(u => u == username))
                return new string[] { "http://ewa.prirator.com.au/security/roles/administrator" }.ToList();

            return new List<String>();
        }
    }
}
