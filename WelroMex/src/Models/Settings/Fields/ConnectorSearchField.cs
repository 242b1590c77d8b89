using WelroMex.Models.Shared;
using WelroMex.New_Core.Interfaces.Factories;

namespace WelroMex.Models.Settings.Fields
{
    /// <summary>
    /// This field allows you to search and retrieve data from the connector and use it on your Pages.
    /// This is similar to the browse field except on that field you need to provide much more detail on how to build
    /// the request and how to parse the results because it doesn't leverage the connector.
    /// </summary>
    public class ConnectorSearchField : IntegrationField, IConnectorField
    {
        /// <summary>
        /// Internal so that only this assembly creates instances directly.
        /// </summary>
        internal ConnectorSearchField()
        {
        }
        
        public override string ConnectorSource { get; set; }

        public override SavedSetting[] Settings { get; set; }

        /// <summary>
        /// XPath expressions for the id and name of imported results.
        /// </summary>
        public string ImportIdXPath { get; set; }

        public string ImportNameXPath { get; set; }

        public bool ImportExisting { get; set; }

        public string[] RestrictFields { get; set; }

        public string[] DefaultShown { get; set; }

        public string ConnectorAction { get; set; }
                
        /// <summary>
        /// Only display and ordering values reach the item field. Connector source, settings and
        /// action stay on this configuration object.
        /// </summary>
        public override ItemMetaDataField ToItemMetaDataField()
        {
            return new ItemMetaDataField
            {
                DisplayName = this.DisplayName,
                FieldName = this.FieldName,
                CanEdit = true,
                FieldType = global::WelroMex.Helpers.FieldTypes.ConnectorSearch,
                DisplayOrder = this.DisplayOrder,
                ShowInSummary = this.ShowInSummary
            };
        }
    }
}
