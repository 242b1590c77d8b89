using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Pages;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages
{
    /// <summary>
    /// File approval page as stored in the settings: files waiting in the pending directory (one
    /// sub-folder per approver) are approved into the approved directory, rejected into the
    /// rejected directory or routed to another approver or page.
    /// </summary>
    public class FAAPage : AppPage, IFieldedPage
    {
        public FAAPage()
        {
            PageType = PageType.FAAPage;
            ApprovedSubFolders = true;
            RejectedSubFolders = true;
        }

        public List<Field> Fields { get; set; } = new List<Field>();

        public string PendingDirectory { get; set; }
        public string ApprovedDirectory { get; set; }
        public bool ApprovedSubFolders { get; set; }
        public string RejectedDirectory { get; set; }
        public bool RejectedSubFolders { get; set; }
        public string ExistingFieldsBasePath { get; set; }

        /// <summary>
        /// Users other than managers only open the folder of their own e-mail address.
        /// </summary>
        public bool EnforceFolderSecurity { get; set; }
        public bool AutoOpenNextFile { get; set; }
        public bool KeepFileNameOnOutput { get; set; }
        public bool ShowSummaryByDefault { get; set; }

        /// <summary>
        /// The page routed files go to; its UrlName. None keeps them on this page.
        /// </summary>
        public string DefaultRoutePage { get; set; }
        public bool UserSelectablePageRoute { get; set; }
    }
}
