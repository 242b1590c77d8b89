using System.Collections.Generic;
using PriraTor.IntegrationServices.Client;

namespace PriraTor.WebApps.Integrations.EIS.Templates
{
    /// <summary>
    /// The settings a lookup action of an instance's connector asks for.
    /// </summary>
    public class LookupTemplate
    {
        public IIntegrationInstance Instance { get; set; }

        public IEnumerable<Setting> Template { get; set; }
    }
}
