/*
 * Request body carrying only a name, read from JSON "name".
 */
using Newtonsoft.Json;

namespace WelroMex.WebAPI.Models.Account.Applications
{
    public class PostCreateApplicationRequestModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
