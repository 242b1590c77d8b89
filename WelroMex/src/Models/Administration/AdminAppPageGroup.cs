/*
 * A named group of admin page entries with a move-items flag and label; the constructor starts
 * Pages as an empty list so entries can be added at once.
 */
using System.Collections.Generic;

namespace WelroMex.Models.Administration
{
    public class AdminAppPageGroup
    {
        public string GroupName { get; set; }

        public List<AdminAppPageGroupPage> Pages { get; set; }

        public bool EnableMoveItems { get; set; }

        public string MoveItemsName { get; set; }

        public AdminAppPageGroup()
        {
            this.Pages = new List<AdminAppPageGroupPage>();
        }
    }
}
