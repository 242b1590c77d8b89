/*
 * Body model shared by every authentication-settings route. It carries the provider choice, server
 * and binding values, BaseOU, a service key and the password-complexity switch.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models;

namespace WelroMex.API.Administration.Authentication.Models
{
    public class AdminAuthenticationSettings
    {
        public AuthenticationSettings.AuthenticationProviders Provider { get; set; }
        public string ServerAddress { get; set; }
        public string BindingUsername { get; set; }
        public string BindingPassword { get; set; }
        public string BaseOU { get; set; }
        public string ServiceKey { get; set; }
        public bool EnforcePasswordComplexity { get; set; }
    }
}
