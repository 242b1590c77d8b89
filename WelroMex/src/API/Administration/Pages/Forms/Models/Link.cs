/*
 * A sharing link of a forms page. Url is left out of JSON when null, and
 * GetFormsPageRequestHandler sets it on read from Alias, or from Id when Alias is empty.
 */
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class Link
    {
        public string Id { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }

        public bool Enabled { get; set; }
        public string Alias { get; set; }

        public string ReferrerCheck { get; set; }
        public bool RequireToken { get; set; }
        public bool Public { get; set; }

        public string CustomCss { get; set; }
    }
}
