/*
 * One display property of browse nodes. Newtonsoft serialises the nullable Type as the enum
 * member's name instead of its number.
 */
using PriraTor.IntegrationServices.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelroMex.API.Pages.Shared.Fields.Models {
    public class IntegrationDisplayProperty {
        public string Id { get; set; }
        public string DisplayName { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public NodePropertyType? Type { get; set; }
    }
}
