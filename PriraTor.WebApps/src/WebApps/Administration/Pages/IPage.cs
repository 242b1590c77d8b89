namespace PriraTor.WebApps.Administration.Pages
{
    /// <summary>
    /// A configured application page, as seen by the page's module.
    /// </summary>
    public interface IPage
    {
        string Id { get; }

        string Name { get; }

        string Description { get; }

        bool Enabled { get; }

        /// <summary>
        /// Hidden pages work but get no menu entry.
        /// </summary>
        bool Hidden { get; }
    }
}
