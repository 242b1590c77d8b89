namespace PriraTor.WebApps.Administration.Fields.Integration
{
    /// <summary>
    /// A field whose choices come from an integration's lookup action.
    /// </summary>
    public class ConnectorLookupField : IntegrationField
    {
        public string IntegrationAction { get; set; }
        public ConnectorLookupFieldType Type { get; set; }
        public bool Required { get; set; }
    }

    public enum ConnectorLookupFieldType
    {
        DropDown
    }
}
