/*
 * Maps an OAuth error body; only error is required, so a body without it fails deserialisation,
 * while description and URI are optional.
 */
using Newtonsoft.Json;

namespace WelroMex.Integrations.OAuth
{
    internal class ErrorResponse
    {
        [JsonProperty(PropertyName = "error", Required = Required.Always)]
        public string Error { get; set; }

        [JsonProperty(PropertyName = "error_description", Required = Required.Default)]
        public string ErrorDescription { get; set; }

        [JsonProperty(PropertyName = "error_uri", Required = Required.Default)]
        public string ErrorUri { get; set; }
    }
}
