/*
 * Groups connector types, connector instances and a string-to-string status map for one
 * integration service.
 */
using System.Collections.Generic;

namespace WelroMex.API.Administration.Integrations.Models
{
    public class IntegrationServiceModel
    {
        public IEnumerable<ConnectorTypeModel> IntegrationTypes { get; set; }
        
        public IEnumerable<ConnectorInstanceModel> IntegrationInstances { get; set; }

        public IDictionary<string, string> Status { get; set; }
    }
}
