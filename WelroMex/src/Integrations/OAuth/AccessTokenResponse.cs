/*
 * Maps a JSON token response; access_token and token_type must be present or deserialisation
 * fails, while expires_in, refresh_token and scope may be missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelroMex.Integrations.OAuth
{
    internal class AccessTokenResponse
    {
        [JsonProperty(PropertyName = "access_token", Required = Required.Always)]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "token_type", Required = Required.Always)]
        public string TokenType { get; set; }

        [JsonProperty(PropertyName = "expires_in", Required = Required.Default)]
        public int? ExpiresIn { get; set; }

        [JsonProperty(PropertyName = "refresh_token", Required = Required.Default)]
        public string RefreshToken { get; set; }

        [JsonProperty(PropertyName = "scope", Required = Required.Default)]
        public string Scope { get; set; }

        /// <summary>
        /// Any JSON fields not mapped above land here, keyed by their JSON name.
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, object> AdditionalProperties { get; set; }
    }
}
