/*
 * Frontend result tagged "queue-selection" that carries queue and page ids as strings, plus
 * free-text comments.
 */
using Newtonsoft.Json;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class QueueSelectionFrontendResult : FrontendResult
    {
        public override string Type => "queue-selection";
        public string QueueId { get; set; }
        public string PageId { get; set; }
        public string Comments { get; set; }
    }
}
