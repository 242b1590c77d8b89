/*
 * Lookup template response. Template keeps the service's sequence as is, so it is enumerated
 * during serialization.
 */
using System.Collections.Generic;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.API.Administration.Integrations.Models
{
    public class IntegrationLookupTemplate
    {
        public IEnumerable<Setting> Template { get; set; }
    
        public string IntegrationId { get; set; }
    }
}
