/*
 * Settings for an indexing list page: page name, optional queue id, metadata, history, view and
 * upload flags, custom and hidden column names, and the nested Vue configuration.
 */
namespace WelroMex.MVC.Pages.Indexing.Models
{
    public class ListModel
    {
        public string PageName { get; set; }
        /// <summary>
        /// Nullable, so a list model can carry no queue.
        /// </summary>
        public System.Guid? QueueId { get; set; }
        public bool EnableMetadata { get; set; }
        public bool CustomMetaDataSelection { get; set; }
        public bool ShowMetadata { get; set; }
        public bool ListShowHistory { get; set; }
        public string DefaultView { get; set; }
        public bool EnableUploads { get; set; }
        public string[] CustomColumns { get; set; }
        public string[] HiddenFields { get; set; }
        public VueListConfiguration Vue { get; set; }
    }
}
