using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelroMex.MVC.Vue
{
    /// <summary>
    /// A named route of the single page application with its parameters, as the application reads it.
    /// </summary>
    internal class Route
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("params")]
        public Dictionary<string, string> Params { get; set; }

        public string AsJson() => JsonConvert.SerializeObject(this);
    }
}
