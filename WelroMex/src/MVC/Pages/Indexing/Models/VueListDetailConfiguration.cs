/*
 * Detail-area settings: the detail columns, enable and thumbnail flags, and the bulk actions.
 */
namespace WelroMex.MVC.Pages.Indexing.Models
{
    public class VueListDetailConfiguration
    {
        public VueDetailColumn[] Columns { get; set; }
        public bool Enabled { get; set; }
        public bool ShowThumbnails { get; set; }
        public Action[] BulkActions { get; set; }
    }
}
