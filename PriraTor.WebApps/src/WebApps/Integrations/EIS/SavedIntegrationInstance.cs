using System.Xml.Serialization;
using PriraTor.IntegrationServices.Client;

namespace PriraTor.WebApps.Integrations.EIS
{
    /// <summary>
    /// An integration instance as the site's settings keep it: the id of its connector type and
    /// the values of its connection settings. Type and the settings' templates come from the
    /// integration service when the instance is loaded, so they are not stored.
    /// </summary>
    public class SavedIntegrationInstance : IIntegrationInstance
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string TypeId { get; set; }

        [XmlIgnore]
        public IIntegrationType Type { get; set; }

        public InstanceConnection Connection { get; set; } = new InstanceConnection();
    }

    public class InstanceConnection
    {
        public InstanceSetting[] Settings { get; set; } = new InstanceSetting[0];
    }

    /// <summary>
    /// The value of one connection setting, with the connector's template for it.
    /// </summary>
    public class InstanceSetting
    {
        public string Id { get; set; }

        public string Value { get; set; }

        [XmlIgnore]
        public Setting Template { get; set; }
    }
}
