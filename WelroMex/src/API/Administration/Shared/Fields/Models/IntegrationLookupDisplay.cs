/*
 * Display settings for an integration lookup, holding only its display type.
 */
namespace WelroMex.API.Administration.Shared.Fields.Models
{
    public class IntegrationLookupDisplay
    {
        public IntegrationLookupDisplayType Type { get; set; }
    }
}
