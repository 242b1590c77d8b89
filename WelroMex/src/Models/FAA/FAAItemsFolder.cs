using System.Collections.Generic;

namespace WelroMex.Models.FAA
{
    /// <summary>
    /// The files of one approver folder that matched a search.
    /// </summary>
    public class FAAItemsFolder
    {
        public string FolderName { get; set; }
        public string FolderUrl { get; set; }
        public List<FAAItem> ApprovalItems { get; set; }
    }
}
