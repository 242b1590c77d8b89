using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Pages
{
    /// <summary>
    /// A named group of pages as the menu shows it; the pages that are in no group form a group
    /// without an id.
    /// </summary>
    public class PageGroup
    {
        public string Id { get; set; }

        public IEnumerable<PageGroupMember> Pages { get; set; }
    }

    public class PageGroupMember
    {
        public IPage Page { get; set; }
    }
}
