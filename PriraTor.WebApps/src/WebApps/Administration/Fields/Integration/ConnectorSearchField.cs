/*
 * Settings of an integration search field, including XPaths for an imported id and name.
 */
namespace PriraTor.WebApps.Administration.Fields.Integration
{
    public class ConnectorSearchField : IntegrationField
    {
        public string ImportIdXPath { get; set; }
        public string ImportNameXPath { get; set; }
        public bool ImportExisting { get; set; }
        public string ConnectorAction { get; set; }
    }
}
