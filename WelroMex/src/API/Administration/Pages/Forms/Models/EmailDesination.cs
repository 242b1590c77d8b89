/*
 * Email destination with a subject, a sender and an HTML body. ToAddress and Items are redeclared
 * with new, so these members hide the base ones. Code that reads them through a Destination
 * reference sees the base-class properties instead.
 */
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public sealed class EmailDesination : Destination
    {
        public override string TypeId
        {
            get { return "PriraTor.OutputConfiguration.Email"; }
        }
        public string Subject { get; set; }
        public new string ToAddress { get; set; }
        public string FromAddress { get; set; }
        public string HtmlContent { get; set; }
        
        [JsonProperty(ItemConverterType = typeof(OutputFileItemConverter))]
        public new OutputFileItem[] Items { get; internal set; }
    }
}
