using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages
{
    /// <summary>
    /// A named group of pages (by page id); items can be moved between the pages of one group.
    /// </summary>
    public class Group
    {
        public string GroupName { get; set; }

        public List<Page> Pages { get; set; } = new List<Page>();

        public bool EnableMoveItems { get; set; }

        public string MoveItemsName { get; set; }

        public class Page
        {
            public string Identifier { get; set; }
        }
    }
}
