/*
 * A key and a value, both plain strings.
 */
using System.Web;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
    public class IntegrationLookupValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
