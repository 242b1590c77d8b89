/*
 * The integration service's endpoint, key and on switch, and the saved integration instances,
 * whose list starts empty.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Integrations.EIS;

namespace PriraTor.WebApps.Administration.Infrastructure.Models
{
    /// <summary>
    /// Connection to the integration service.
    /// </summary>
    public class IntegrationSettings
    {
        public string Endpoint { get; set; }
        public string ApiKey { get; set; }
        public bool Enabled { get; set; }

        public List<SavedIntegrationInstance> Instances { get; set; } = new List<SavedIntegrationInstance>();
    }
}
