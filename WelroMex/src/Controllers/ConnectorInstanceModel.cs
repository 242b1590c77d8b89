using System.Collections.Generic;
using System.Linq;
using WelroMex.Integrations;
using WelroMex.Models.Shared;

namespace WelroMex.Controllers
{
    /// <summary>
    ///     Represents a <see cref="IIntegrationInstance"/> in web-application form
    /// </summary>
    public class ConnectorInstanceModel
    {
        private readonly IIntegrationInstance instance;

        /// <summary>
        /// Copies the instance's values; ConnectionSettings is keyed by each setting's Id.
        /// </summary>
        public ConnectorInstanceModel(IIntegrationInstance instance)
        {
            Type = new ConnectorTypeModel(instance.Type);

            Id = instance.Id;
            Name = instance.Name;
            Description = instance.Description;

            // Stays null when the instance has no connection or no settings; duplicate setting Ids
            // make ToDictionary throw.
            ConnectionSettings = instance?
                .Connection?
                .Settings?
                .ToDictionary(s => s.Id, s => new IntegrationSettingModel(s));
        }

        /// <summary>
        ///     For de-serialization purposes
        /// </summary>
        public ConnectorInstanceModel()
        {
        }

        /// <summary>
        ///     Determines if this instance is available 
        /// </summary>
        public bool IsAvailable { get; set; } = true;

        /// <summary>
        ///     The information about the type of this instance, to leverage the UI
        /// </summary>
        public ConnectorTypeModel Type { get; private set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        ///     Settings which configure how the connection between the web application and source
        ///     is made
        /// </summary>
        public IDictionary<string, IntegrationSettingModel> ConnectionSettings { get; set; }

    }
}
