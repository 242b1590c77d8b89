using System.Collections.Generic;

namespace WelroMex.Models.Administration.Pages
{
    /// <summary>
    /// The page groups and the pages in no group, as edited on the groups screen.
    /// </summary>
    public class AdminAppPageGroupsModel
    {
        public List<GroupModel> Groups { get; set; } = new List<GroupModel>();

        public List<GroupPageModel> UngroupedPages { get; set; } = new List<GroupPageModel>();
    }
}
