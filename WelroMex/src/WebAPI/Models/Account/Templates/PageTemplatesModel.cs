/*
 * JSON shape for a named, identified group of page templates, each template carrying only a name
 * and an id.
 */
using Newtonsoft.Json;

namespace WelroMex.WebAPI.Models.Account.Templates
{
    public class PageTemplatesModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("templates")]
        public PageTemplateModel[] Templates { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }

    public class PageTemplateModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
