/*
 * JSON models for a page's name, id and template summaries, plus a payload for creating a
 * template.
 */
using Newtonsoft.Json;

namespace WelroMex.API.Pages.Forms.Models
{
    public class PageTemplatesModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("templates")]
        public TemplateSummary[] Templates { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }

    public class TemplateSummary
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }
    /// <summary>
    /// Has no JsonProperty names, so its properties serialize under their C# names.
    /// </summary>
    public class CreateTemplatePayload
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
    }
}
