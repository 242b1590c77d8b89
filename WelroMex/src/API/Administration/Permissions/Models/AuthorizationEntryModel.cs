/*
 * One search result. Type is "user" or "role", and for a role both Id and Name hold the group's
 * name.
 */
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Permissions.Models
{
    public class AuthorizationEntryModel
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
