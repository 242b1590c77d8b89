using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;

namespace WelroMex.Models.FAA
{
    /// <summary>
    /// One file with its fields, as the detail screen shows it.
    /// </summary>
    public class FAAModel
    {
        public FAAItem ApprovalItem { get; set; }
        public FAAPage ApprovalsPageBase { get; set; }
    }
}
