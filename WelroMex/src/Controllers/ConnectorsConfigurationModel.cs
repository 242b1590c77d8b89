using WelroMex.Integrations;

namespace WelroMex.Controllers
{
    /// <summary>
    ///     Represents the configuration model of the <see cref="WelroMex.WebAPI.IntegrationsConfiguration"/>
    /// </summary>
    public class ConnectorsConfigurationModel
    {
        public string Endpoint { get; set; }
        /// <summary>
        /// Only code in this assembly can set Service; Endpoint and ServiceApiKey are settable by
        /// anyone.
        /// </summary>
        public IntegrationServiceModel Service { get; internal set; }
        public string ServiceApiKey { get; set; }
    }
}
