namespace WelroMex.New_Core.Types.Configuration
{
    using PriraTor.WebApps.Administration.Infrastructure.Models;

    public class AuthenticationSettings
    {
        /// <summary>
        /// Fully qualified because this class shares its name with the Infrastructure model that
        /// declares AuthenticationProviders.
        /// </summary>
        public PriraTor.WebApps.Administration.Infrastructure.Models.AuthenticationSettings.AuthenticationProviders Provider { get; set; }
        public string ServerAddress { get; set; }
        public string BindingUsername { get; set; }
        public string BindingPassword { get; set; }
        public string ServiceKey { get; set; }
        public string BaseOU { get; set; }
        public bool EnforcePasswordComplexity { get; set; }
    }
}
