/*
 * Holds what the screen listing one folder needs: the folder's files, the page they belong to, the
 * folder's address and flags for links and summary display.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;

namespace WelroMex.Models.FAA
{
    /// <summary>
    /// The files of one approver's folder.
    /// </summary>
    public class FAAListModel
    {
        public List<FAAItem> ApprovalList { get; set; }
        public FAAPage ApprovalsPageBase { get; set; }
        public string FolderAddress { get; set; }
        public bool ShowOverviewLink { get; set; }
        public bool ShowSearchLink { get; set; }
        public bool ShowSummaryByDefault { get; set; }
    }
}
