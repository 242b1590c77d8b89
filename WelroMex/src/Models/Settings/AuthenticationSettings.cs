/*
 * Settings for the authentication provider: its server address and binding credentials.
 */
using WelroMex.Models.Administration;
using WelroMex.Models.Shared;

namespace WelroMex.Models.Settings
{
    public class AuthenticationSettings
    {
        public Helpers.AuthenticationProviders Provider { get; set; }
        public string ServerAddress { get; set; }
        public string BindingUsername { get; set; }
        public string BindingPassword { get; set; }
    }
}
