/*
 * Holds an endpoint, an API key and a service model; Service can be assigned only from within its
 * own assembly.
 */
namespace WelroMex.API.Administration.Integrations.Models
{
    public class ConnectorsConfigurationModel
    {
        public string Endpoint { get; set; }
        
        public IntegrationServiceModel Service { get; internal set; }
        
        public string ServiceApiKey { get; set; }
    }
}
