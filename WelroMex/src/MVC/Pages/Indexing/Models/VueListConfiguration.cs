/*
 * Top-level client configuration for a list: queue id as a string, default view, upload flag,
 * filter, and nested content, detail and auto-refresh settings.
 */
namespace WelroMex.MVC.Pages.Indexing.Models
{
    public class VueListConfiguration
    {
        public string QueueId { get; set; }
        public string DefaultView { get; set; }
        public bool EnableUpload { get; set; }
        public string Filter { get; set; }
        public VueListContentConfiguration Content { get; set; }
        public VueListDetailConfiguration Detail { get; set; }
        public VueAutoRefreshConfiguration AutoRefresh { get; set; }
    }
}
