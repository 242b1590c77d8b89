/*
 * Authentication settings: the provider that signs users in (none, a directory server or the local
 * user list), plus the directory connection details.
 */
namespace PriraTor.WebApps.Administration.Infrastructure.Models
{
    public class AuthenticationSettings
    {
        public enum AuthenticationProviders
        {
            None,
            ActiveDirectory,
            LocalUsers
        }

        /// <summary>
        /// Defaults to None, the enum's first member.
        /// </summary>
        public AuthenticationProviders Provider { get; set; }
        public string ServerAddress { get; set; }
        public string BindingUsername { get; set; }

        /// <summary>
        /// Stored encrypted.
        /// </summary>
        public string BindingPassword { get; set; }
        public string ServiceKey { get; set; }
        public string BaseOU { get; set; }
        public bool EnforcePasswordComplexity { get; set; }
    }
}
