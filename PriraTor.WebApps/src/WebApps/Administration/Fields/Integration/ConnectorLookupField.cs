namespace PriraTor.WebApps.Administration.Fields.Integration
{
    /// <summary>
    /// A field whose choices come from an integration's lookup action.
    /// </summary>
    public class ConnectorLookupField : IntegrationField
    {
        public string IntegrationAction { get; set; }
        public ConnectorLookupFieldType Type { get; set; }

        /// <summary>
        /// The field's ValidationMandatory, which the administration converter sets.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool Required { get => ValidationMandatory; set => ValidationMandatory = value; }
    }

    public enum ConnectorLookupFieldType
    {
        DropDown
    }
}
