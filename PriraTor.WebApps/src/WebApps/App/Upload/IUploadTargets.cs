namespace PriraTor.WebApps.App.Upload
{
    /// <summary>
    /// Where an upload page keeps its sessions and delivers its files; handed in by the site from
    /// the page settings.
    /// </summary>
    public interface IUploadTargets
    {
        /// <summary>
        /// The page's settings, or null when there is no upload page with the id.
        /// </summary>
        UploadTarget For(string pageId);
    }

    public class UploadTarget
    {
        /// <summary>
        /// Folder holding the open sessions; "~/" paths are below the site. Empty for the default
        /// folder.
        /// </summary>
        public string SessionsDirectory { get; set; }

        /// <summary>
        /// Folder the files are delivered to; "~/" paths are below the site.
        /// </summary>
        public string CompletedDirectory { get; set; }

        /// <summary>
        /// Delivered files keep their uploaded names; otherwise each gets a new unique name.
        /// </summary>
        public bool KeepFileNames { get; set; }
    }
}
