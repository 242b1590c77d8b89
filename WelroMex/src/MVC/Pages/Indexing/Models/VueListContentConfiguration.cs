/*
 * Content-area settings for a list: enable, metadata, history and custom metadata selection flags,
 * hidden field names and a thumbnail size.
 */
namespace WelroMex.MVC.Pages.Indexing.Models
{
    public class VueListContentConfiguration
    {
        public bool EnableMetadata { get; set; }
        public bool Enabled { get; set; }
        public bool ShowMetadata { get; set; }
        public bool ListShowHistory { get; set; }
        public bool CustomMetaDataSelection { get; set; }
        public string[] HiddenFields { get; set; }
        public ThumbnailSize Thumbnail { get; set; }
    }
}
