/*
 * A detail column tagged "metadata" whose Metadata string Json.NET writes under the name
 * "metadata".
 */
using Newtonsoft.Json;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    public class MetadataColumn : VueDetailColumn
    {
        public override string Type => "metadata";
        
        [JsonProperty(PropertyName = "metadata")]
        public string Metadata { get; set; }
    }
}
