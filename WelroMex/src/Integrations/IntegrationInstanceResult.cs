using System;
using PriraTor.WebApps.Integrations.EIS;

namespace WelroMex.Integrations
{
    /// <summary>
    /// A stored integration instance as loaded; with an error when its type or settings template
    /// could not be had from the integration service, the instance is still there to be shown.
    /// </summary>
    public class IntegrationInstanceResult
    {
        public IntegrationInstanceResult(IIntegrationInstance instance, Exception error = null)
        {
            Instance = instance;
            Error = error;
        }

        public IIntegrationInstance Instance { get; }

        public Exception Error { get; }

        public bool HasError => Error != null;
    }
}
