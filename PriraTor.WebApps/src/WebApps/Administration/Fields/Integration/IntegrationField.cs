namespace PriraTor.WebApps.Administration.Fields.Integration
{
    /// <summary>
    /// A field served by an integration (connector) source.
    /// </summary>
    public abstract class IntegrationField : Field
    {
        public virtual string ConnectorSource { get; set; }
        public virtual SavedSetting[] Settings { get; set; } = new SavedSetting[0];
        public string[] RestrictFields { get; set; }
        public string[] DefaultShown { get; set; }
    }

    /// <summary>
    /// A stored setting of an integration action, by key.
    /// </summary>
    public class SavedSetting
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
