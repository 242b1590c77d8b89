using System;

namespace PriraTor.WebApps.App.Upload
{
    /// <summary>
    /// An open upload session of a page.
    /// </summary>
    public class UploadSession
    {
        public string Id { get; set; }

        public string PageId { get; set; }

        public string Owner { get; set; }

        public DateTime Created { get; set; }
    }
}
