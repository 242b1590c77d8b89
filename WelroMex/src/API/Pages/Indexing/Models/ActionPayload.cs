/*
 * Carries an action's metadata, id and frontend results, and each Frontend element is deserialized
 * through FrontendResultConverter.
 */
using PriraTor.WebApps.API.Contracts.Shared.Metadata;
using Newtonsoft.Json;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class ActionPayload
    {
        public MetadataItemModel[] Metadata { get; set; }
        public string Id { get; set; }

        [JsonProperty(ItemConverterType = typeof(FrontendResultConverter))]
        public FrontendResult[] Frontend { get; set; }
    }
}
