/*
 * Base class for output destinations: each subclass fixes TypeId, and Items elements are read one
 * at a time through OutputFileItemConverter.
 */
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public abstract class Destination
    {
        public abstract string TypeId { get; }
        
        public string ToAddress { get; set; }

        [JsonProperty(ItemConverterType = typeof(OutputFileItemConverter))]
        public OutputFileItem[] Items { get; set; }
    }
}
