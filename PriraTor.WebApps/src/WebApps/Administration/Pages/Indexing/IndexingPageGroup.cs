using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Pages.Indexing
{
    /// <summary>
    /// The page group an indexing page belongs to; items can be moved between its pages (by id)
    /// when Enabled.
    /// </summary>
    public class IndexingPageGroup
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Caption of the move control.
        /// </summary>
        public string ControlName { get; set; }

        public IEnumerable<string> Pages { get; set; }
    }
}
