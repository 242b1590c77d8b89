/*
 * Frontend result whose type tag is "merge" and which carries a master item id.
 */
using Newtonsoft.Json;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class MergeDocumentFrontendResult : FrontendResult
    {
        public override string Type => "merge";
        public string MasterItemId { get; set; }
    }
}
