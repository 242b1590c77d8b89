/*
 * Type summary: GetIntegrationsQueryHandler fills Name from the type's DisplayName and fills each
 * flag from the matching capability.
 */
namespace WelroMex.API.Administration.Integrations.Models
{
    public class IntegrationType
    {
        public string Id { get; set; }
        
        public string Name { get; set; }

        public bool Browse { get; set; }
        
        public bool Lookup { get; set; }
        
        public bool Upload { get; set; }
        
        public bool Search { get; set; }
    }
}
