namespace PriraTor.WebApps.Administration.Fields.Integration
{
    public class ConnectorLookupField : IntegrationField
    {
        public bool Required { get; set; }
    }
}
