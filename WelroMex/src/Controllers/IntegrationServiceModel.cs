using System.Collections.Generic;
namespace WelroMex.Controllers
{
    /// <summary>
    ///     Represents a <see cref="T:WelroMex.Integrations.IIntegrationService" /> in web-application form
    /// </summary>
    public class IntegrationServiceModel
    {
        /// <summary>
        ///     A list of integrations which this application understands
        /// </summary>
        public IEnumerable<ConnectorTypeModel> IntegrationTypes { get; set; }

        /// <summary>
        ///     A list of instances which have been built in the specified type.
        /// </summary>
        public IEnumerable<ConnectorInstanceModel> IntegrationInstances { get; set; }

        /// <summary>
        ///     Additional status information about the integration services
        /// </summary>
        public IDictionary<string, string> Status { get; set; }
    }
}
