/*
 * Stores an upload page's settings: its session and completed directories, its fields, and
 * optional limits on file type, size and count, each limit paired with a switch.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Pages;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Upload
{
    /// <summary>
    /// Upload page as stored in the settings.
    /// </summary>
    public class FUAPage : AppPage, IFieldedPage
    {
        public FUAPage()
        {
            PageType = PageType.FUAPage;
        }

        public string SessionsDirectory { get; set; }
        public string CompletedDirectory { get; set; }
        public List<Field> Fields { get; set; } = new List<Field>();
        public bool RestrictFileTypes { get; set; }
        /// <summary>
        /// Pattern text held alongside its RestrictFileTypes switch.
        /// </summary>
        public string RestrictFileTypesRegex { get; set; }
        public bool RestrictFileSize { get; set; }
        /// <summary>
        /// A long, so a size limit can exceed what an int holds.
        /// </summary>
        public long RestrictFileSizeAmount { get; set; }
        public bool RestrictFileCount { get; set; }
        public int RestrictFileCountAmount { get; set; }
        public bool KeepFileNameOnOutput { get; set; }
    }
}
