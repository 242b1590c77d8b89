/*
 * Copies an integration instance's identity, type and connection settings into a serializable
 * model. The mapping constructor reads instance.Type, Id, Name and Description directly, so it
 * needs a non-null instance with a non-null Type.
 */
using PriraTor.WebApps.Integrations.EIS;
using Serilog;

namespace WelroMex.API.Administration.Integrations.Models
{
    public class ConnectorInstanceModel
    {
        public ConnectorInstanceModel(IIntegrationInstance instance)
        {
            Type = new ConnectorTypeModel(instance.Type);
            Id = instance.Id;
            Name = instance.Name;
            Description = instance.Description;
            // ConnectionSettings stays null when the instance has no Connection.
            ConnectionSettings = instance?.Connection?.Settings;
        }

        public ConnectorInstanceModel()
        {
            
        }

        public bool IsAvailable { get; set; } = true;

        /// <summary>
        /// The setter is private, so only the mapping constructor fills Type; the parameterless
        /// constructor leaves it null.
        /// </summary>
        public ConnectorTypeModel Type { get; private set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /**
         * Connection settings
         */
        public InstanceSetting[] ConnectionSettings { get; set; }
    }
}
