/*
 * Instance summary that GetIntegrationsQueryHandler builds for the instance endpoints, carrying
 * its type's capability flags.
 */
namespace WelroMex.API.Administration.Integrations.Models
{
    public class IntegrationInstance
    {
        public string Id { get; set; }
        
        public string Name { get; set; }
        
        public string Description { get; set; }
        
        public IntegrationType Type { get; set; }
    }
}
