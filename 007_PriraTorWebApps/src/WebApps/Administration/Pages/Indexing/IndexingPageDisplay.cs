namespace PriraTor.WebApps.Administration.Pages.Indexing
{
    /// <summary>
    /// How an indexing page shows itself.
    /// </summary>
    public class IndexingPageDisplay
    {
        public GeneralDisplay General { get; set; } = new GeneralDisplay();

        public class GeneralDisplay
        {
            /// <summary>
            /// Menu entries of the page show the count of waiting items.
            /// </summary>
            public BadgesDisplay Badges { get; set; } = new BadgesDisplay();
        }

        public class BadgesDisplay
        {
            public bool Enabled { get; set; }
        }
    }
}
