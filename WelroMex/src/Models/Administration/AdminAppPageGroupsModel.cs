/*
 * Holds admin pages in two buckets, pages outside any group and a list of groups; the constructor
 * starts both lists empty rather than null.
 */
using System.Collections.Generic;

namespace WelroMex.Models.Administration
{
    public class AdminAppPageGroupsModel
    {
        public List<AdminAppPageGroupPage> UngroupedPages { get; set; }

        public List<AdminAppPageGroup> Groups { get; set; }

        public AdminAppPageGroupsModel()
        {
            this.UngroupedPages = new List<AdminAppPageGroupPage>();
            this.Groups = new List<AdminAppPageGroup>();
        }
    }
}
