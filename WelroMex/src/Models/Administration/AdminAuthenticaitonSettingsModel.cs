/*
 * Holds the chosen authentication provider plus a server address and a binding user name and
 * password, all as plain settable properties.
 */
using static WelroMex.Helpers;

namespace WelroMex.Models.Administration
{
    public class AdminAuthenticaitonSettingsModel
    {
        public AuthenticationProviders Provider { get; set; }

        public string ServerAddress { get; set; }

        public string BindingUsername { get; set; }

        public string BindingPassword { get; set; }
    }
}
