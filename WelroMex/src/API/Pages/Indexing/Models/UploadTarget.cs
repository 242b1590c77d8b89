using System.CodeDom;
using Newtonsoft.Json;

namespace WelroMex.API.Pages.Indexing.Models
{
    /// <summary>
    /// Where an upload should land; the system picks any target field that is left out.
    /// </summary>
    public class UploadTarget
    {
        /// <summary>
        ///     The stage the item should be assigned to
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string StageId { get; set; }
        /// <summary>
        ///     The queue the item should be assigned to
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string QueueId { get; set; }
        /// <summary>
        ///     The page the item should be assigned to
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PageId { get; set; }
        /// <summary>
        ///     The type the queue should be assigned to
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string QueueTypeId { get; set; }
    }
}
