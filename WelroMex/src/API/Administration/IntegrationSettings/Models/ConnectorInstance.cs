/*
 * Describes one connector instance: its identity, display text, availability flag, and the setting
 * values it connects with.
 */
using WelroMex.API.Administration.Integrations.Models;

namespace WelroMex.API.Administration.IntegrationSettings.Models
{
    public class ConnectorInstance
    {
        /// <summary>
        /// Only this class can assign Type, so callers cannot set it directly.
        /// </summary>
        public ConnectorTypeModel Type { get; private set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// New instances count as available unless set otherwise.
        /// </summary>
        public bool IsAvailable { get; set; } = true;

        public InstanceSetting[] ConnectionSettings { get; set; }

    }
}
