/*
 * Search template response that pairs the instance ID reported by the service with that instance's
 * setting sequence.
 */
using System.Collections.Generic;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.API.Administration.Integrations.Models
{
    public class IntegrationSearchTemplate
    {
        public string IntegrationId { get; set; }
    
        public IEnumerable<Setting> Template { get; set; }
    }
}
