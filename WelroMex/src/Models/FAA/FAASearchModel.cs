using System.Collections.Generic;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;

namespace WelroMex.Models.FAA
{
    /// <summary>
    /// The search form of a page and, once searched, the matching files by folder.
    /// </summary>
    public class FAASearchModel
    {
        public FAAPage ApprovalsPageBase { get; set; }

        /// <summary>
        /// Null until a search is made.
        /// </summary>
        public List<FAAItemsFolder> ApprovalFolders { get; set; }
    }
}
