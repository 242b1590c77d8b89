using Newtonsoft.Json;

namespace WelroMex.WebAPI.Models.Account.Applications
{
    /// <summary>
    /// An application key of the current user; Id is the key to send as "Authorization: Key {id}".
    /// </summary>
    public class ApplicationKeyModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
    }
}
