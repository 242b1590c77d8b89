/*
 * Derived observee tagged "indexing" that points at a page and a queue, and holds view and
 * indexed-display flags.
 */
namespace WelroMex.API.Administration.Pages.Monitor.Models
{
    public class IndexingObservee : Observee
    {
        public override string Type => "indexing";
        public string PageId { get; set; }
        public string QueueTypeId { get; set; }
        public string QueueId { get; set; }
        public bool AllowView { get; set; }
        public bool ShowIndexed { get; set; }
    }
}
