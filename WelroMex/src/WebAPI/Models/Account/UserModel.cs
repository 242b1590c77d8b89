using Newtonsoft.Json;

namespace WelroMex.WebAPI.Models.Account
{
    /// <summary>
    /// The signed-in user as api/account describes it; an anonymous caller gets Authenticated false.
    /// </summary>
    public class UserModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// The user's role claims, the product's own role URIs given by their short names.
        /// </summary>
        [JsonProperty("groups")]
        public string[] Groups { get; set; }

        /// <summary>
        /// The authentication type of the identity (which provider signed the user in).
        /// </summary>
        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("authenticated")]
        public bool Authenticated { get; set; }
    }
}
