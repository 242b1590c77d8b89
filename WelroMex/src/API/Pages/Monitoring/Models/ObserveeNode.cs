/*
 * Groups a node with its observee, its parent and child entries, and a flag allowing file
 * downloads.
 */
namespace WelroMex.API.Pages.Monitoring.Models
{
    public class ObserveeNode
    {
        public ObserveeSummary Observee { get; set; }
        public NodeSummary Node { get; set; }
        public ObserveeNodeChild[] Parents { get; set; }
        public ObserveeNodeChild[] Children { get; set; }
        public bool AllowDownloadingFiles { get; set; }
    }
}
