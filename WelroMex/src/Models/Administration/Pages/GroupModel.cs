/*
 * One page group as edited on the groups screen: its name, its pages and its move-items settings.
 */
using System.Collections.Generic;

namespace WelroMex.Models.Administration.Pages
{
    public class GroupModel
    {
        public string GroupName { get; set; }

        public bool EnableMoveItems { get; set; }

        public string MoveItemsName { get; set; }

        public List<GroupPageModel> Pages { get; set; } = new List<GroupPageModel>();
    }
}
