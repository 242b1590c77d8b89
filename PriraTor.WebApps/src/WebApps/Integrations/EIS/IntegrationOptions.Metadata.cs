using System.Collections.Generic;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Util.Filter;

namespace PriraTor.WebApps.Integrations.EIS
{
    /// <summary>
    /// What a user's call adds to an instance's settings: the filter that fills placeholders, the
    /// user's client authorisation and settings that replace the instance's own (e.g. the user's
    /// Username and Password).
    /// </summary>
    public class IntegrationOptions
    {
        public IntegrationOptions(IFilterContext filter, ClientAuthorisation clientAuthorisation, IDictionary<string, string> instanceOverrides)
        {
            Filter = filter;
            ClientAuthorisation = clientAuthorisation;
            InstanceOverrides = instanceOverrides;
        }

        public IFilterContext Filter { get; }

        public ClientAuthorisation ClientAuthorisation { get; }

        public IDictionary<string, string> InstanceOverrides { get; }
    }
}
