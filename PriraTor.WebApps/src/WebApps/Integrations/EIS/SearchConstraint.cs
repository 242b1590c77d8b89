using PriraTor.IntegrationServices.Client;

namespace PriraTor.WebApps.Integrations.EIS
{
    /// <summary>
    /// One condition of a search: a property, how it compares and the value.
    /// </summary>
    public class SearchConstraint
    {
        public string FieldId { get; set; }

        public SearchFilterOperator Operator { get; set; }

        public string Value { get; set; }
    }
}
