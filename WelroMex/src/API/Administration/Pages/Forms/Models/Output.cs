/*
 * Form output: arrays of artefacts and destinations. Each element is read through
 * GeneratedConverter or DestinationConverter, so its concrete subclass follows its typeId.
 */
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class Output
    {
        [JsonProperty(ItemConverterType = typeof(GeneratedConverter))]
        public Generated[] Artefacts { get; set; }

        [JsonProperty(ItemConverterType = typeof(DestinationConverter))]
        public Destination[] Destinations { get; set; }
    }
}
