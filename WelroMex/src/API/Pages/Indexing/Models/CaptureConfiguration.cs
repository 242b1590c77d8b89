using System;
using System.Web;

namespace WelroMex.API.Pages.Indexing.Models
{
    /// <summary>
    /// Configures how this page may be used to capture new content
    /// into the index.
    /// </summary>
    public class CaptureConfiguration
    {
        /// <summary>
        /// Gets or sets which scan profiles may be used with this page.
        /// </summary>
        public Guid[] ScanProfiles { get; set; }

        /// <summary>
        /// Gets or sets the collection of fields to capture values for when capturing with this page.
        /// </summary>
        public string[] Fields { get; set; }
    }
}
