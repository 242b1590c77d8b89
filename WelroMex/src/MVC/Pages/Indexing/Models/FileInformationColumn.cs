/*
 * A detail column tagged "fileInfo" whose Information value Json.NET writes under the name
 * "information".
 */
using Newtonsoft.Json;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    public class FileInformationColumn : VueDetailColumn
    {
        public override string Type => "fileInfo";
        
        [JsonProperty(PropertyName = "information")]
        public FileInformationType Information { get; set; }
    }
}
