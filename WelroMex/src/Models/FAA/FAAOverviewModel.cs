using System.Collections.Generic;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;

namespace WelroMex.Models.FAA
{
    /// <summary>
    /// Every approver folder of a page with its file count.
    /// </summary>
    public class FAAOverviewModel
    {
        public List<FAAOverviewItem> ApprovalOverviewList { get; set; }
        public FAAPage ApprovalsPageBase { get; set; }
    }
}
